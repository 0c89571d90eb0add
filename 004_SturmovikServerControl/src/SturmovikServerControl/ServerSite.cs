namespace SturmovikServerControl
{

using NLog;
using System;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;

    public static class Entry {
      internal static Logger logger {get{return Search.Logging.logger;}}
      public static void info(string src, string m)
        {logger.Info(string.Format("{0}: {1}", src, m));}
      public static void verbose(string src, string m)
        {logger.Debug(string.Format("{0}: {1}", src, m));}
      public static void error(string src, string m) 
        {logger.Error(string.Format("{0}: {1}", src, m));}
        
    [Serializable]
    public class WarpStartFailureException : Exception, System.Collections.IStructuralEquatable {
      /// <summary>
      /// Hides Exception.Message only where the type is this class; read through an Exception
      /// reference, the base message is returned instead.
      /// </summary>
      internal new string Message;
      public WarpStartFailureException(string data0) { this.Message = data0; }
      public WarpStartFailureException() { }
      protected WarpStartFailureException
          (System.Runtime.Serialization.SerializationInfo info, 
           System.Runtime.Serialization.StreamingContext context) : base (info, context) { }
      public string Data0 { get { return Message; } }
      public int GetHashCode(System.Collections.IEqualityComparer comp) {
        int dataHash = Data0 != null ? Data0.GetHashCode() : 0;
        // A null Data0 hashes as 0, so the result is then the seed -1640531527 itself.
        return -1640531527 + dataHash;
      }
      public override int GetHashCode() { return GetHashCode(LanguagePrimitives.GenericEqualityComparer); }
      public bool Equals(object obj, System.Collections.IEqualityComparer comp) {
        var other = obj as WarpStartFailureException;
        return other != null && string.Equals(Data0, other.Data0);
      }
      public bool Equals(Exception obj) {
        var other = obj as WarpStartFailureException;
        return other != null && string.Equals(Data0, other.Data0);
      }
      /// <summary>
      /// Only an Exception argument can compare equal; equality is then decided by Data0 alone.
      /// </summary>
      public override bool Equals(object obj) {
        var exception = obj as Exception;
        if (exception != null) { return Equals(exception); }
        return false;
      }
    }

      public static string mkNetShAdvice(string url) {
        var bindFail = "Failed to bind http listener.";
        var advise = "Maybe executing the following command (without leading $) as administrator can resolve this.";
        var cmd = string.Format("$ netsh http add urlacl url={0} user={1}\\{2}", url, Environment.UserDomainName, Environment.UserName);
        // The list order is the printed line order, joined by "\n" with no trailing newline.
        var lines = FSharpList<string>.Cons(bindFail, FSharpList<string>.Cons(advise, FSharpList<string>.Cons(cmd, FSharpList<string>.Empty)));
        return string.Join("\n", lines);           
      }
    }

}
