// Plain stand-in for WebSharper (remoting attributes, Web.IContext, UserSession and
// Remoting.GetContext), which no registry here serves. Only what the controller calls.
using System;
using System.Collections.Generic;
using System.Threading;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;

namespace WebSharper
{
    /// <summary>Marks a server method the client calls. Plain marker here.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RemoteAttribute : Attribute
    {
    }

    /// <summary>Marks a server method the client calls. Plain marker here.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public sealed class RpcAttribute : Attribute
    {
    }
}

namespace WebSharper.Web
{
    /// <summary>The logged-in user of one browser session.</summary>
    public interface IUserSession
    {
        /// <summary>None (null) when nobody is logged in.</summary>
        FSharpAsync<FSharpOption<string>> GetLoggedInUser();

        FSharpAsync<Unit> LoginUser(string user);

        FSharpAsync<Unit> Logout();
    }

    public interface IContext
    {
        IUserSession UserSession { get; }
    }

    public static class Remoting
    {
        /// <summary>Set by the host for each request; flows into the asyncs started from it.</summary>
        internal static readonly AsyncLocal<IContext> Current = new AsyncLocal<IContext>();

        /// <summary>The current request's context (null outside any request).</summary>
        public static IContext GetContext()
        {
            return Current.Value;
        }
    }

    /// <summary>
    /// One browser session (one cookie): its logged-in user and its pages, each built once.
    /// </summary>
    internal sealed class Session : IContext, IUserSession
    {
        internal readonly string Id = Guid.NewGuid().ToString("N");

        internal readonly Dictionary<string, UI.Next.Doc> Pages = new Dictionary<string, UI.Next.Doc>();

        private volatile string user;

        public IUserSession UserSession
        {
            get { return this; }
        }

        public FSharpAsync<FSharpOption<string>> GetLoggedInUser()
        {
            return WhenStarted(() => user == null ? null : FSharpOption<string>.Some(user));
        }

        public FSharpAsync<Unit> LoginUser(string user)
        {
            return WhenStarted<Unit>(() => { this.user = user; return null; });
        }

        public FSharpAsync<Unit> Logout()
        {
            return WhenStarted<Unit>(() => { user = null; return null; });
        }

        /// <summary>An async that runs body each time it is started.</summary>
        private static FSharpAsync<T> WhenStarted<T>(Func<T> body)
        {
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(
                FuncConvert.FromFunc<Unit, FSharpAsync<T>>(_ => ExtraTopLevelOperators.DefaultAsyncBuilder.Return(body())));
        }
    }
}
