/*
 * Connects actions on a server control page to asynchronous server calls and writes the results
 * into WebSharper Var cells, so that views bound to those cells redraw. The status refresh chain
 * first calls getSps for an instance and formats the number into vSps. It then fetches the status
 * into vStatus and finally the player list into vPlayers, and each request starts only after the
 * previous one has completed. A separate loop reruns a given update computation with a one-minute
 * sleep after each run, with no end of its own. Other handlers start the user search, an offload
 * request and a fixed-reason ban in the background and return at once. Each step is a small
 * function object whose fields carry the instance name and the shared Var cells to the next step.
 */
namespace SturmovikServerControl
{
    public static partial class Client
    {
        internal sealed partial class SearchWorkflow : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>>
        {
            /// <summary>
            /// Builds the search request from SearchView.GuidInput and PatternInput and pairs it with
            /// ResultsVarSetter, which receives the list of string triples from searchUser. The
            /// values are read each time this runs, not when the handler was built.
            /// </summary>
            public override Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> Invoke(Microsoft.FSharp.Core.Unit unitVar)
            {
                // searchUser returns an async for the GUID and pattern as they stand now, so
                // editing the inputs after this line does not change this search.
                Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Collections.FSharpList<System.Tuple<string, string, string>>> computation = SturmovikServerControl.Server.searchUser(Search.SearchView.GuidInput.Value, Search.SearchView.PatternInput.Value);
                // ResultsVarSetter is the continuation and receives the list of string triples
                // only when the search succeeds. If the search fails, the continuation is skipped
                // and the failure goes to the async's error path.
                Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Collections.FSharpList<System.Tuple<string, string, string>>, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> binder = new ResultsVarSetter();
                // MakeAsync wraps the bind step as a new async, so the search and the step that
                // stores its results run in order inside one computation.
                return Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<Microsoft.FSharp.Core.Unit>(new ResultsBindStep(computation, binder));
            }
        }

        /// <summary>
        /// Takes unit and returns unit. It starts the search workflow in the background and returns
        /// at once, so the caller does not wait for the server to answer.
        /// </summary>
        [global::System.Serializable]
        internal sealed class SearchClickHandler : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal SearchClickHandler()
            {
            }

            public override Microsoft.FSharp.Core.Unit Invoke(Microsoft.FSharp.Core.Unit unitVar)
            {
                // Delay keeps the search body from running until Start runs it, so the inputs are
                // read at click time.
                Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> computation = Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Microsoft.FSharp.Core.Unit>(new SturmovikServerControl.Client.SearchWorkflow());
                // Start runs the computation without waiting for it. Null for the optional
                // cancellation token means the default token is used, so nothing here can cancel
                // the search.
                Microsoft.FSharp.Control.FSharpAsync.Start(computation, null);
                // Null is the unit value, so the handler returns nothing; results appear only
                // through the Var that the search continuation sets.
                return null;
            }
        }

        /// <summary>
        /// Last step of the status chain: it writes the received player list into the shared Var
        /// and ends the computation.
        /// </summary>
        [global::System.Serializable]
        internal sealed class PlayerListSetter : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Collections.FSharpList<System.Tuple<string, string>>, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>>
        {
            /// <summary>
            /// The same Var instance is passed down from FetchSps, so setting it here updates
            /// whatever view reads the player list.
            /// </summary>
            public WebSharper.UI.Next.Var<Microsoft.FSharp.Collections.FSharpList<System.Tuple<string, string>>> vPlayers;

            [System.Diagnostics.DebuggerNonUserCode]
            internal PlayerListSetter(WebSharper.UI.Next.Var<Microsoft.FSharp.Collections.FSharpList<System.Tuple<string, string>>> vPlayers)
            {
                this.vPlayers = vPlayers;
            }

            public override Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> Invoke(Microsoft.FSharp.Collections.FSharpList<System.Tuple<string, string>> players)
            {
                // Replaces the whole list rather than merging into it, so players missing from the
                // new list disappear, and an empty list clears the display.
                WebSharper.UI.Next.Var.Set<Microsoft.FSharp.Collections.FSharpList<System.Tuple<string, string>>>(vPlayers, players);
                // Zero is an async that completes with unit at once, which ends the chain
                // successfully.
                return Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
            }
        }

        /// <summary>
        /// Async body that runs the player-list computation and hands its result to the binder.
        /// ctxt carries the success, error and cancellation continuations of the enclosing async.
        /// </summary>
        [global::System.Serializable]
        internal sealed class PlayerListBind : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Control.AsyncReturn>
        {
            /// <summary>
            /// The computation whose list result is awaited; the attribute hides it from the
            /// debugger's variable view.
            /// </summary>
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Collections.FSharpList<System.Tuple<string, string>>> computation;

            /// <summary>
            /// Continuation that takes the list; it runs only after the computation has succeeded.
            /// </summary>
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Collections.FSharpList<System.Tuple<string, string>>, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> binder;

            [System.Diagnostics.DebuggerNonUserCode]
            internal PlayerListBind(Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Collections.FSharpList<System.Tuple<string, string>>> computation, Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Collections.FSharpList<System.Tuple<string, string>>, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override Microsoft.FSharp.Control.AsyncReturn Invoke(Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.Unit> ctxt)
            {
                // Bind starts computation with ctxt extended so that success calls binder. Errors
                // and cancellation go to ctxt's own handlers, so binder is skipped.
                return Microsoft.FSharp.Control.AsyncPrimitives.Bind<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Collections.FSharpList<System.Tuple<string, string>>>(ctxt, computation, binder);
            }
        }

        /// <summary>
        /// Middle step of the chain: it stores the status string and then requests the player list
        /// for the same instance.
        /// </summary>
        [global::System.Serializable]
        internal sealed class OnStatusReceived : Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>>
        {
            /// <summary>
            /// The instance name is passed unchanged from FetchSps through every step, so all three
            /// requests in one refresh target the same instance.
            /// </summary>
            public string instance;

            public WebSharper.UI.Next.Var<string> vStatus;

            /// <summary>
            /// Kept only to pass on to PlayerListSetter; this step does not write it.
            /// </summary>
            public WebSharper.UI.Next.Var<Microsoft.FSharp.Collections.FSharpList<System.Tuple<string, string>>> vPlayers;

            [System.Diagnostics.DebuggerNonUserCode]
            internal OnStatusReceived(string instance, WebSharper.UI.Next.Var<string> vStatus, WebSharper.UI.Next.Var<Microsoft.FSharp.Collections.FSharpList<System.Tuple<string, string>>> vPlayers)
            {
                this.instance = instance;
                this.vStatus = vStatus;
                this.vPlayers = vPlayers;
            }

            public override Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> Invoke(string status)
            {
                // The status is written before the player list is requested. Until that request
                // finishes, the new status is shown next to the previous player list.
                WebSharper.UI.Next.Var.Set<string>(vStatus, status);
                // If this request fails, vStatus has already changed but vPlayers keeps its old
                // value.
                Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Collections.FSharpList<System.Tuple<string, string>>> computation = SturmovikServerControl.Server.getPlayerList(instance);
                // Receives the same vPlayers instance, so the list is written to the cell the view
                // reads.
                Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Collections.FSharpList<System.Tuple<string, string>>, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> binder = new SturmovikServerControl.Client.PlayerListSetter(vPlayers);
                return Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<Microsoft.FSharp.Core.Unit>(new SturmovikServerControl.Client.PlayerListBind(computation, binder));
            }
        }

        /// <summary>
        /// Same bind pattern as PlayerListBind, except that it awaits a status string and then
        /// calls OnStatusReceived.
        /// </summary>
        [global::System.Serializable]
        internal sealed class StatusBind : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Control.AsyncReturn>
        {
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public Microsoft.FSharp.Control.FSharpAsync<string> computation;

            /// <summary>
            /// Continuation for the status string; it is never called if the status request fails.
            /// </summary>
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> binder;

            [System.Diagnostics.DebuggerNonUserCode]
            internal StatusBind(Microsoft.FSharp.Control.FSharpAsync<string> computation, Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override Microsoft.FSharp.Control.AsyncReturn Invoke(Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.Unit> ctxt)
            {
                return Microsoft.FSharp.Control.AsyncPrimitives.Bind<Microsoft.FSharp.Core.Unit, string>(ctxt, computation, binder);
            }
        }

        /// <summary>
        /// First continuation of the chain: it formats the received number into vSps and then
        /// requests the status for the same instance.
        /// </summary>
        [global::System.Serializable]
        internal sealed class OnSpsReceived : Microsoft.FSharp.Core.FSharpFunc<float, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>>
        {
            public string instance;

            public WebSharper.UI.Next.Var<string> vStatus;

            public WebSharper.UI.Next.Var<string> vSps;

            public WebSharper.UI.Next.Var<Microsoft.FSharp.Collections.FSharpList<System.Tuple<string, string>>> vPlayers;

            [System.Diagnostics.DebuggerNonUserCode]
            internal OnSpsReceived(string instance, WebSharper.UI.Next.Var<string> vStatus, WebSharper.UI.Next.Var<string> vSps, WebSharper.UI.Next.Var<Microsoft.FSharp.Collections.FSharpList<System.Tuple<string, string>>> vPlayers)
            {
                this.instance = instance;
                this.vStatus = vStatus;
                this.vSps = vSps;
                this.vPlayers = vPlayers;
            }

            public override Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> Invoke(float sps)
            {
                // %3.1f prints one digit after the point with a minimum width of three, so 12.345
                // becomes "12.3", 5 becomes "5.0" and 0.04 becomes "0.0". Any such value already
                // has at least three characters, so the width never adds padding.
                WebSharper.UI.Next.Var.Set<string>(vSps, Microsoft.FSharp.Core.PrintfModule.PrintFormatToStringThen<Microsoft.FSharp.Core.FSharpFunc<float, string>>(new Microsoft.FSharp.Core.PrintfFormat<Microsoft.FSharp.Core.FSharpFunc<float, string>, Microsoft.FSharp.Core.Unit, string, string, float>("%3.1f")).Invoke(sps));
                // The status is requested only after vSps has been set, so a failed status request
                // leaves vSps updated while vStatus and vPlayers keep their old values.
                Microsoft.FSharp.Control.FSharpAsync<string> computation = SturmovikServerControl.Server.getStatus(instance);
                // Passes on vStatus and vPlayers; vSps is not needed by any later step.
                Microsoft.FSharp.Core.FSharpFunc<string, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> binder = new SturmovikServerControl.Client.OnStatusReceived(instance, vStatus, vPlayers);
                return Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<Microsoft.FSharp.Core.Unit>(new SturmovikServerControl.Client.StatusBind(computation, binder));
            }
        }

        /// <summary>
        /// Bind step that awaits the float from getSps before OnSpsReceived runs.
        /// </summary>
        [global::System.Serializable]
        internal sealed class SpsBind : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Control.AsyncReturn>
        {
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public Microsoft.FSharp.Control.FSharpAsync<float> computation;

            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public Microsoft.FSharp.Core.FSharpFunc<float, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> binder;

            [System.Diagnostics.DebuggerNonUserCode]
            internal SpsBind(Microsoft.FSharp.Control.FSharpAsync<float> computation, Microsoft.FSharp.Core.FSharpFunc<float, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override Microsoft.FSharp.Control.AsyncReturn Invoke(Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.Unit> ctxt)
            {
                // A failure or cancellation of getSps reaches ctxt's handlers directly, so no Var
                // is touched in that run.
                return Microsoft.FSharp.Control.AsyncPrimitives.Bind<Microsoft.FSharp.Core.Unit, float>(ctxt, computation, binder);
            }
        }

        /// <summary>
        /// Start of the refresh chain for one instance. It holds the instance name and the three
        /// Vars, and each call to Invoke calls getSps again and builds a new sps, status and
        /// players sequence, so one object can be run repeatedly.
        /// </summary>
        [global::System.Serializable]
        internal sealed class FetchSps : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>>
        {
            public string instance;

            public WebSharper.UI.Next.Var<string> vStatus;

            public WebSharper.UI.Next.Var<string> vSps;

            public WebSharper.UI.Next.Var<Microsoft.FSharp.Collections.FSharpList<System.Tuple<string, string>>> vPlayers;

            [System.Diagnostics.DebuggerNonUserCode]
            internal FetchSps(string instance, WebSharper.UI.Next.Var<string> vStatus, WebSharper.UI.Next.Var<string> vSps, WebSharper.UI.Next.Var<Microsoft.FSharp.Collections.FSharpList<System.Tuple<string, string>>> vPlayers)
            {
                this.instance = instance;
                this.vStatus = vStatus;
                this.vSps = vSps;
                this.vPlayers = vPlayers;
            }

            /// <summary>
            /// Builds and returns the chain without starting it; whoever receives the async decides
            /// when, and how often, it runs.
            /// </summary>
            public override Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> Invoke(Microsoft.FSharp.Core.Unit unitVar)
            {
                // First request of the chain; the status and player requests are made only if it
                // succeeds.
                Microsoft.FSharp.Control.FSharpAsync<float> computation = SturmovikServerControl.Server.getSps(instance);
                // OnSpsReceived gets all three Vars because it, or a step it creates, writes each
                // of them.
                Microsoft.FSharp.Core.FSharpFunc<float, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> binder = new SturmovikServerControl.Client.OnSpsReceived(instance, vStatus, vSps, vPlayers);
                return Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<Microsoft.FSharp.Core.Unit>(new SturmovikServerControl.Client.SpsBind(computation, binder));
            }
        }

        /// <summary>
        /// Starts sendOffLoadServerInput for the held instance and returns at once, without waiting
        /// for the outcome or reporting it.
        /// </summary>
        [global::System.Serializable]
        internal sealed class SendOffloadInput : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>
        {
            /// <summary>
            /// Instance name fixed when the handler is created; every invocation targets that same
            /// instance.
            /// </summary>
            public string instance;

            [System.Diagnostics.DebuggerNonUserCode]
            internal SendOffloadInput(string instance)
            {
                this.instance = instance;
            }

            public override Microsoft.FSharp.Core.Unit Invoke(Microsoft.FSharp.Core.Unit unitVar)
            {
                Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> computation = SturmovikServerControl.Server.sendOffLoadServerInput(instance);
                // Null for the optional cancellation token means the default token; the call runs
                // in the background.
                Microsoft.FSharp.Control.FSharpAsync.Start(computation, null);
                // Returns unit at once, before the server call has finished.
                return null;
            }
        }

        /// <summary>
        /// Loop condition for UpdateLoop. It never returns false, so the loop stops only if its
        /// body fails or the computation is cancelled.
        /// </summary>
        [global::System.Serializable]
        internal sealed class AlwaysTrue : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, bool>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal AlwaysTrue()
            {
            }

            public override bool Invoke(Microsoft.FSharp.Core.Unit unitVar)
            {
                return true;
            }
        }

        /// <summary>
        /// Async body that completes at once with unit, passed as null, through the success
        /// continuation of ctxt.
        /// </summary>
        [global::System.Serializable]
        internal sealed class SucceedUnit : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Control.AsyncReturn>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal SucceedUnit()
            {
            }

            public override Microsoft.FSharp.Control.AsyncReturn Invoke(Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.Unit> ctxt)
            {
                return ctxt.OnSuccess(null);
            }
        }

        /// <summary>
        /// Continuation that runs after the sleep. It ignores the unit result and returns an async
        /// that succeeds at once, which ends one loop iteration.
        /// </summary>
        [global::System.Serializable]
        internal sealed class ReturnAfterSleep : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal ReturnAfterSleep()
            {
            }

            public override Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> Invoke(Microsoft.FSharp.Core.Unit result)
            {
                return Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<Microsoft.FSharp.Core.Unit>(new SturmovikServerControl.Client.SucceedUnit());
            }
        }

        /// <summary>
        /// Binds the sleep computation to ReturnAfterSleep, so the iteration completes only after
        /// the full wait.
        /// </summary>
        [global::System.Serializable]
        internal sealed class DelayBind : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Control.AsyncReturn>
        {
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> computation;

            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> binder;

            [System.Diagnostics.DebuggerNonUserCode]
            internal DelayBind(Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> computation, Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override Microsoft.FSharp.Control.AsyncReturn Invoke(Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.Unit> ctxt)
            {
                // If the sleep is cancelled, binder is skipped and the cancellation goes to ctxt,
                // which ends the loop.
                return Microsoft.FSharp.Control.AsyncPrimitives.Bind<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>(ctxt, computation, binder);
            }
        }

        /// <summary>
        /// Step that runs after each update and waits 60000 milliseconds, that is 60 seconds,
        /// before the iteration ends.
        /// </summary>
        [global::System.Serializable]
        internal sealed class SleepOneMinute : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal SleepOneMinute()
            {
            }

            public override Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> Invoke(Microsoft.FSharp.Core.Unit result)
            {
                // The sleep starts only after update has finished, so the gap between two update
                // starts is 60 seconds plus the update's own duration; an update taking 2 seconds
                // gives 62 seconds.
                Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> computation = Microsoft.FSharp.Control.FSharpAsync.Sleep(60000);
                Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> binder = new SturmovikServerControl.Client.ReturnAfterSleep();
                return Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<Microsoft.FSharp.Core.Unit>(new SturmovikServerControl.Client.DelayBind(computation, binder));
            }
        }

        /// <summary>
        /// Runs the update computation and then SleepOneMinute. If update fails, the sleep is
        /// skipped and the failure ends the While loop.
        /// </summary>
        [global::System.Serializable]
        internal sealed class UpdateBind : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Control.AsyncReturn>
        {
            /// <summary>
            /// The same async value is run again on every iteration; running an F# async again
            /// repeats its work, so each pass makes new calls.
            /// </summary>
            public Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> update;

            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> binder;

            [System.Diagnostics.DebuggerNonUserCode]
            internal UpdateBind(Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> update, Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> binder)
            {
                this.update = update;
                this.binder = binder;
            }

            public override Microsoft.FSharp.Control.AsyncReturn Invoke(Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.Unit> ctxt)
            {
                return Microsoft.FSharp.Control.AsyncPrimitives.Bind<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>(ctxt, update, binder);
            }
        }

        /// <summary>
        /// Body of one loop iteration: update first, then the one-minute sleep.
        /// </summary>
        [global::System.Serializable]
        internal sealed class UpdateThenSleep : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>>
        {
            public Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> update;

            [System.Diagnostics.DebuggerNonUserCode]
            internal UpdateThenSleep(Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> update)
            {
                this.update = update;
            }

            public override Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> Invoke(Microsoft.FSharp.Core.Unit unitVar)
            {
                // A new SleepOneMinute is created each iteration; it holds no state, so sharing
                // one would behave the same.
                Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> binder = new SturmovikServerControl.Client.SleepOneMinute();
                return Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<Microsoft.FSharp.Core.Unit>(new SturmovikServerControl.Client.UpdateBind(update, binder));
            }
        }

        /// <summary>
        /// Builds the polling loop around a caller-supplied update computation, with update running
        /// first and no wait at the start.
        /// </summary>
        [global::System.Serializable]
        internal sealed class UpdateLoop : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>>
        {
            public Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> update;

            [System.Diagnostics.DebuggerNonUserCode]
            internal UpdateLoop(Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> update)
            {
                this.update = update;
            }

            public override Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> Invoke(Microsoft.FSharp.Core.Unit unitVar)
            {
                // While checks AlwaysTrue before every iteration, including the first, so update
                // runs as soon as the loop starts. Delay makes each iteration call
                // UpdateThenSleep.Invoke again rather than reusing one built body.
                return Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.While(new SturmovikServerControl.Client.AlwaysTrue(), Microsoft.FSharp.Core.ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<Microsoft.FSharp.Core.Unit>(new SturmovikServerControl.Client.UpdateThenSleep(update)));
            }
        }

        /// <summary>
        /// Completes at once with unit; it behaves the same as SucceedUnit and ends the ban
        /// computation.
        /// </summary>
        [global::System.Serializable]
        internal sealed class SucceedUnitAsync : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Control.AsyncReturn>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal SucceedUnitAsync()
            {
            }

            public override Microsoft.FSharp.Control.AsyncReturn Invoke(Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.Unit> ctxt)
            {
                return ctxt.OnSuccess(null);
            }
        }

        /// <summary>
        /// Continuation after banUser that discards the unit result and succeeds, so the ban async
        /// completes only after banUser has completed.
        /// </summary>
        [global::System.Serializable]
        internal sealed class ReturnAfterBan : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>>
        {
            [System.Diagnostics.DebuggerNonUserCode]
            internal ReturnAfterBan()
            {
            }

            public override Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> Invoke(Microsoft.FSharp.Core.Unit result)
            {
                return Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<Microsoft.FSharp.Core.Unit>(new SturmovikServerControl.Client.SucceedUnitAsync());
            }
        }

        /// <summary>
        /// Binds the banUser computation to ReturnAfterBan; a failed ban goes to ctxt's error
        /// handler and ReturnAfterBan is skipped.
        /// </summary>
        [global::System.Serializable]
        internal sealed class BanBind : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.Unit>, Microsoft.FSharp.Control.AsyncReturn>
        {
            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> computation;

            [global::System.Diagnostics.DebuggerBrowsable(global::System.Diagnostics.DebuggerBrowsableState.Never)]
            public Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> binder;

            [System.Diagnostics.DebuggerNonUserCode]
            internal BanBind(Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> computation, Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override Microsoft.FSharp.Control.AsyncReturn Invoke(Microsoft.FSharp.Control.AsyncActivation<Microsoft.FSharp.Core.Unit> ctxt)
            {
                return Microsoft.FSharp.Control.AsyncPrimitives.Bind<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>(ctxt, computation, binder);
            }
        }

        /// <summary>
        /// Async step that calls banUser for playerId and then completes. It sets no Var, so
        /// nothing on the page changes because of the ban.
        /// </summary>
        [global::System.Serializable]
        internal sealed class BanPlayerForDay : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>>
        {
            /// <summary>
            /// Player id fixed at construction and passed unchanged to banUser.
            /// </summary>
            public string playerId;

            [System.Diagnostics.DebuggerNonUserCode]
            internal BanPlayerForDay(string playerId)
            {
                this.playerId = playerId;
            }

            public override Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> Invoke(Microsoft.FSharp.Core.Unit unitVar)
            {
                // The duration argument is fixed at 24 and the reason text is constant, so every
                // ban made through this step differs only in the player id.
                Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit> computation = SturmovikServerControl.Server.banUser(playerId, 24, "Manual ban for a day");
                Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Control.FSharpAsync<Microsoft.FSharp.Core.Unit>> binder = new SturmovikServerControl.Client.ReturnAfterBan();
                // Only the description is returned here; the ban request is made when the caller
                // runs this async.
                return Microsoft.FSharp.Control.AsyncPrimitives.MakeAsync<Microsoft.FSharp.Core.Unit>(new SturmovikServerControl.Client.BanBind(computation, binder));
            }
        }

        [global::System.Serializable]
        internal sealed partial class BanPlayerAction : Microsoft.FSharp.Core.FSharpFunc<Microsoft.FSharp.Core.Unit, Microsoft.FSharp.Core.Unit>
        {
            /// <summary>
            /// Player id stored when the action is created, so the action always bans the same
            /// player.
            /// </summary>
            public string playerId;

            [System.Diagnostics.DebuggerNonUserCode]
            internal BanPlayerAction(string playerId)
            {
                this.playerId = playerId;
            }
        }
    }
}
