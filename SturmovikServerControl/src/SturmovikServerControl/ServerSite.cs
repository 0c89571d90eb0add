/*
 * Serves the controller's web pages and exits when termination is signalled. main builds the page
 * table once, starts one Warp host per configured controller URL and records each host. If any URL
 * cannot be bound, startHost logs the cause and throws an exception carrying netsh advice; main
 * prints that advice, disposes the hosts already started and returns 1. Otherwise it starts
 * DueEntries.Loop in the background, blocks until Server.Termination completes, then disposes
 * every host and returns 0.
 */
namespace SturmovikServerControl
{

using NLog;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.FSharp.Core;
using Microsoft.FSharp.Collections;
using WebSharper;
using WebSharper.UI.Next;

    public static class Entry {
      internal static Logger logger {get{return Search.Logging.logger;}}
      /// <summary>
      /// Each helper writes "src: m", so info("Entry.main", "Listening on x") logs "Entry.main:
      /// Listening on x".
      /// </summary>
      public static void info(string src, string m)
        {logger.Info(string.Format("{0}: {1}", src, m));}
      /// <summary>
      /// verbose and debug both log at Debug level, so their output looks the same.
      /// </summary>
      public static void verbose(string src, string m)
        {logger.Debug(string.Format("{0}: {1}", src, m));}
      public static void error(string src, string m) 
        {logger.Error(string.Format("{0}: {1}", src, m));}
      public static void debug(string src, string m)
        {logger.Debug(string.Format("{0}: {1}", src, m));}
      public static void warning(string src, string m)
        {logger.Warn(string.Format("{0}: {1}", src, m));}
        
    /// <summary>
    /// Carries the netsh advice text as Data0; hashing and equality depend on Data0 only.
    /// </summary>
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
      /// <summary>
      /// The comparer argument is unused; the result is the fixed seed plus Data0's own string
      /// hash.
      /// </summary>
      public int GetHashCode(System.Collections.IEqualityComparer comp) {
        int dataHash = Data0 != null ? Data0.GetHashCode() : 0;
        // A null Data0 hashes as 0, so the result is then the seed -1640531527 itself.
        return -1640531527 + dataHash;
      }
      public override int GetHashCode() { return GetHashCode(LanguagePrimitives.GenericEqualityComparer); }
      /// <summary>
      /// string.Equals compares ordinally, and two null Data0 values count as equal.
      /// </summary>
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

      /// <summary>A page: one line of links, then the screen.</summary>
      static Doc page(Doc screen) {
        // Item1 becomes the href and Item2 the link text; the margin keeps adjacent links apart.
        var links = new[] { ("/", "Status"), ("/schedule", "Schedule"), ("/search", "Search"), ("/login", "Login") }
          .Select(link => (Doc)Doc.Element("a", new[] { Attr.Create("href", link.Item1), Attr.Create("style", "margin-right: 1em") }, new[] { Doc.TextNode(link.Item2) }));
        return Doc.Element("div", new Attr[0], new Doc[] { Doc.Element("nav", new Attr[0], links), screen });
      }

      /// <summary>The controller's pages, each built once per browser session.</summary>
      internal static IDictionary<string, Func<Doc>> pages() {
        // Instance names are captured once per pages() call, but CampaignsByName is checked each
        // time the status page is built.
        var instances = ServerState.AppConfiguration.Instances.Select(instance => instance.Name).ToArray();
        return new Dictionary<string, Func<Doc>> {
          ["/"] = () => page(Doc.Element("div", new Attr[0], instances.Select(name => Client.ServerStatus(name, ServerState.CampaignsByName.ContainsKey(name))))),
          ["/login"] = () => page(Client.Login()),
          ["/schedule"] = () => page(Client.Schedule(instances)),
          ["/search"] = () => page(Search.SearchView.Root),
        };
      }

      /// <summary>Serves the pages on url; a URL that cannot be bound gives the netsh advice.</summary>
      internal static IDisposable startHost(IDictionary<string, Func<Doc>> pages, string url) {
        // The returned IDisposable stops serving this URL when disposed.
        try { return Warp.Run(pages, new[] { url }); }
        catch (Exception e) {
          // The original message is logged here because the thrown exception carries only the
          // advice.
          error("Entry.startHost", e.Message);
          throw new WarpStartFailureException(mkNetShAdvice(url));
        }
      }

      public static int main(string[] argv) {
        // Hosts are collected so that a failure on a later URL can dispose those already started.
        var hosts = new List<IDisposable>();
        try {
          // One page table is shared by all hosts.
          var site = pages();
          foreach (var url in ServerState.AppConfiguration.ControllerUrls) {
            hosts.Add(startHost(site, url));
            info("Entry.main", "Listening on " + url);
          }
        }
        catch (WarpStartFailureException e) {
          Console.WriteLine(e.Data0);
          // The due-entry loop is never started on this path, and 1 becomes the exit code.
          hosts.ForEach(host => host.Dispose());
          return 1;
        }
        // The loop runs on the thread pool and its task is not awaited or observed.
        Task.Run(DueEntries.Loop);
        // Blocks the main thread until the termination task completes.
        Server.Termination.Task.Wait();
        info("Entry.main", "Terminating");
        hosts.ForEach(host => host.Dispose());
        return 0;
      }

      /// <summary>
      /// Entry point; all work happens in main.
      /// </summary>
      public static int Main(string[] argv) => main(argv);
    }

}
