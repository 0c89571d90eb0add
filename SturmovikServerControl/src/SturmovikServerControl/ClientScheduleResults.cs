/*
 * Bridges the results of server scheduling calls into reactive UI state on the client side. Five
 * handler classes each take the boolean result of a scheduling request and write a status message
 * into a shared Var<string>: empty on success, a request-specific failure text otherwise. Each
 * handler is paired with a Bind class that holds the server computation and the handler, and
 * chains them so the handler runs only after the computation produces its bool. ScheduleFetcher
 * follows the same shape to load the scheduled list into a Var through ScheduleListSetter, and
 * ConstantAsync and SequenceAsync return or chain unit workflows. ScheduledEvent orders, equates
 * and hashes instances purely by their integer tag.
 */
namespace SturmovikServerControl
{
    using CampaignServerControl;
    using Microsoft.FSharp.Collections;
    using Microsoft.FSharp.Control;
    using Microsoft.FSharp.Core;
    using System;
    using System.Collections;
    using System.Diagnostics;
    using System.Runtime.CompilerServices;
    using WebSharper.UI.Next;

    public static partial class Client
    {
        public sealed partial class ScheduledEvent : IEquatable<Client.ScheduledEvent>, IStructuralEquatable, IComparable<Client.ScheduledEvent>, IComparable, IStructuralComparable
        {
            /// <summary>
            /// Returns one shared instance, so every StartCampaign value is the same object; the
            /// equality members below still compare by tag rather than by reference.
            /// </summary>
            [DebuggerNonUserCode, DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public static Client.ScheduledEvent StartCampaign
            {
                // The case index 4 here is the same number IsStartCampaign tests against Tag.
                [CompilationMapping(SourceConstructFlags.UnionCase, 4)]
                get
                {
                    return _unique_StartCampaign;
                }
            }

            [DebuggerNonUserCode, DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public bool IsStartCampaign
            {
                [DebuggerNonUserCode]
                get
                {
                    // True exactly for the case mapped with index 4, such as the instance returned
                    // by StartCampaign.
                    return this.Tag == 4;
                }
            }

            /// <summary>
            /// The case number is the only state the comparison, equality and hashing members read,
            /// so two instances with the same tag behave identically in sorting, dictionaries and
            /// sets.
            /// </summary>
            [DebuggerNonUserCode, DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public int Tag
            {
                [DebuggerNonUserCode]
                get
                {
                    return this._tag;
                }
            }

            [DebuggerNonUserCode, SpecialName]
            internal object __DebugDisplay()
            {
                // Uses F# structured %A formatting with extra flags for the debugger view; it
                // formats the same value that ToString prints.
                return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<Client.ScheduledEvent, string>>(new PrintfFormat<FSharpFunc<Client.ScheduledEvent, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);
            }

            public override string ToString()
            {
                // %+A formatting prints the union case through F#'s structured printer, so the
                // output follows the case rather than the CLR type name.
                return ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<Client.ScheduledEvent, string>>(new PrintfFormat<FSharpFunc<Client.ScheduledEvent, string>, Unit, string, string, Client.ScheduledEvent>("%+A")).Invoke(this);
            }

            public int CompareTo(Client.ScheduledEvent obj)
            {
                // Null ordering rule: a null sorts before any instance, and two nulls compare
                // equal.
                if (this == null)
                {
                    if (obj == null)
                    {
                        return 0;
                    }
                    return -1;
                }
                if (obj == null)
                {
                    return 1;
                }
                // Equal tags short-circuit to 0; for example, two StartCampaign values (tag 4)
                // compare equal.
                if (this._tag == obj._tag)
                {
                    return 0;
                }
                // The sign of the tag difference gives the order; for example, tag 4 against tag 1
                // returns 3, so the tag-4 value sorts after the tag-1 value.
                return this._tag - obj._tag;
            }

            public int CompareTo(object obj)
            {
                // A null obj casts to null and the typed overload returns 1; an object of another
                // type makes the cast throw InvalidCastException.
                return this.CompareTo((Client.ScheduledEvent) obj);
            }

            public int CompareTo(object obj, System.Collections.IComparer comp)
            {
                // The comparer argument is never consulted; ordering is by tag exactly as in the
                // typed CompareTo, and a non-ScheduledEvent argument makes this cast throw.
                Client.ScheduledEvent other = (Client.ScheduledEvent)obj;
                if (this == null)
                {
                    if (other == null)
                    {
                        return 0;
                    }
                    return -1;
                }
                if (other == null)
                {
                    return 1;
                }
                if (this._tag == other._tag)
                {
                    return 0;
                }
                return this._tag - other._tag;
            }

            /// <summary>
            /// The hash is the tag itself and the comparer is unused, which keeps it consistent
            /// with Equals: values with equal tags always hash alike.
            /// </summary>
            public int GetHashCode(System.Collections.IEqualityComparer comp)
            {
                if (this == null)
                {
                    return 0;
                }
                return this._tag;
            }

            public sealed override int GetHashCode()
            {
                // Delegates with F#'s generic comparer only to satisfy the overload's signature;
                // the result is still just the tag.
                return this.GetHashCode(LanguagePrimitives.GenericEqualityComparer);
            }

            public bool Equals(object obj, System.Collections.IEqualityComparer comp)
            {
                if (this == null)
                {
                    return (obj == null);
                }
                // The as-cast turns null or an object of any other type into null, so those inputs
                // yield false rather than throwing.
                Client.ScheduledEvent other = obj as Client.ScheduledEvent;
                if (other == null)
                {
                    return false;
                }
                return this._tag == other._tag;
            }

            public bool Equals(Client.ScheduledEvent obj)
            {
                if (this == null)
                {
                    return (obj == null);
                }
                if (obj == null)
                {
                    return false;
                }
                return this._tag == obj._tag;
            }

            public sealed override bool Equals(object obj)
            {
                // A null or foreign-type argument returns false; otherwise the typed Equals
                // decides by tag.
                Client.ScheduledEvent other = obj as Client.ScheduledEvent;
                if (other != null)
                {
                    return this.Equals(other);
                }
                return false;
            }
        }

        /// <summary>
        /// Continuation for a mission scheduling request: it receives the server's success flag and
        /// turns it into the status text shown to the user.
        /// </summary>
        [Serializable]
        internal sealed class MissionScheduleResultHandler : FSharpFunc<bool, FSharpAsync<Unit>>
        {
            public Var<string> vStatus;

            [DebuggerNonUserCode]
            internal MissionScheduleResultHandler(Var<string> vStatus)
            {
                this.vStatus = vStatus;
            }

            public override FSharpAsync<Unit> Invoke(bool scheduled)
            {
                string str;
                // Success writes an empty string, which clears any earlier failure text; for
                // example, a failed attempt followed by a successful one leaves the status empty.
                if (scheduled)
                {
                    str = "";
                }
                else
                {
                    str = "Failed to schedule mission";
                }
                // Setting the Var notifies any views bound to vStatus, so the message appears
                // without further calls.
                Var.Set<string>(vStatus, str);
                // Returns an empty workflow so the bound chain completes with unit once the status
                // is written.
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
            }
        }

        /// <summary>
        /// Pairs the mission scheduling computation with its result handler; when started through
        /// an async activation it runs the computation and then hands the bool to the handler.
        /// </summary>
        [Serializable]
        internal sealed class BindScheduleResultAsync : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpAsync<bool> computation;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<bool, FSharpAsync<Unit>> binder;

            [DebuggerNonUserCode]
            internal BindScheduleResultAsync(FSharpAsync<bool> computation, FSharpFunc<bool, FSharpAsync<Unit>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
            {
                // AsyncPrimitives.Bind starts computation in ctxt and calls binder only if it
                // returns normally; an exception or cancellation flows through ctxt and the
                // handler never runs, leaving vStatus unchanged.
                return AsyncPrimitives.Bind<Unit, bool>(ctxt, this.computation, this.binder);
            }
        }

        /// <summary>
        /// Same pattern as the mission handler, but its failure text names the broadcast request.
        /// </summary>
        [Serializable]
        internal sealed class BroadcastScheduleResultHandler : FSharpFunc<bool, FSharpAsync<Unit>>
        {
            public Var<string> vStatus;

            [DebuggerNonUserCode]
            internal BroadcastScheduleResultHandler(Var<string> vStatus)
            {
                this.vStatus = vStatus;
            }

            public override FSharpAsync<Unit> Invoke(bool scheduled)
            {
                string str;
                if (scheduled)
                {
                    str = "";
                }
                else
                {
                    str = "Failed to schedule broadcast";
                }
                Var.Set<string>(vStatus, str);
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
            }
        }

        /// <summary>
        /// Chains the broadcast scheduling computation to BroadcastScheduleResultHandler, with the
        /// same ordering and failure behaviour as the mission pair.
        /// </summary>
        [Serializable]
        internal sealed class BindBroadcastResultAsync : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpAsync<bool> computation;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<bool, FSharpAsync<Unit>> binder;

            [DebuggerNonUserCode]
            internal BindBroadcastResultAsync(FSharpAsync<bool> computation, FSharpFunc<bool, FSharpAsync<Unit>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
            {
                return AsyncPrimitives.Bind<Unit, bool>(ctxt, this.computation, this.binder);
            }
        }

        /// <summary>
        /// Turns the shutdown scheduling result into status text: empty on success, a
        /// shutdown-specific failure message otherwise.
        /// </summary>
        [Serializable]
        internal sealed class ShutdownScheduleResultHandler : FSharpFunc<bool, FSharpAsync<Unit>>
        {
            public Var<string> vStatus;

            [DebuggerNonUserCode]
            internal ShutdownScheduleResultHandler(Var<string> vStatus)
            {
                this.vStatus = vStatus;
            }

            public override FSharpAsync<Unit> Invoke(bool scheduled)
            {
                string str;
                if (scheduled)
                {
                    str = "";
                }
                else
                {
                    str = "Failed to schedule shutdown";
                }
                Var.Set<string>(vStatus, str);
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
            }
        }

        /// <summary>
        /// Chains the shutdown scheduling computation to its handler; the handler runs only after
        /// the computation yields its bool.
        /// </summary>
        [Serializable]
        internal sealed class BindShutdownResultAsync : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpAsync<bool> computation;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<bool, FSharpAsync<Unit>> binder;

            [DebuggerNonUserCode]
            internal BindShutdownResultAsync(FSharpAsync<bool> computation, FSharpFunc<bool, FSharpAsync<Unit>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
            {
                return AsyncPrimitives.Bind<Unit, bool>(ctxt, this.computation, this.binder);
            }
        }

        /// <summary>
        /// Handles the result of scheduling a campaign state reset by writing an empty status or
        /// the reset failure text.
        /// </summary>
        [Serializable]
        internal sealed class CampaignStateResetResultHandler : FSharpFunc<bool, FSharpAsync<Unit>>
        {
            public Var<string> vStatus;

            [DebuggerNonUserCode]
            internal CampaignStateResetResultHandler(Var<string> vStatus)
            {
                this.vStatus = vStatus;
            }

            public override FSharpAsync<Unit> Invoke(bool scheduled)
            {
                string str;
                if (scheduled)
                {
                    str = "";
                }
                else
                {
                    str = "Failed to schedule campaign state reset";
                }
                Var.Set<string>(vStatus, str);
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
            }
        }

        /// <summary>
        /// Binds the campaign state reset computation to its result handler in the same way as the
        /// other Bind classes.
        /// </summary>
        [Serializable]
        internal sealed class BindCampaignStateResetResultAsync : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpAsync<bool> computation;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<bool, FSharpAsync<Unit>> binder;

            [DebuggerNonUserCode]
            internal BindCampaignStateResetResultAsync(FSharpAsync<bool> computation, FSharpFunc<bool, FSharpAsync<Unit>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
            {
                return AsyncPrimitives.Bind<Unit, bool>(ctxt, this.computation, this.binder);
            }
        }

        /// <summary>
        /// Handles the result of scheduling a campaign engine start; like the other handlers, it
        /// writes to vStatus and completes.
        /// </summary>
        [Serializable]
        internal sealed class CampaignEngineStartResultHandler : FSharpFunc<bool, FSharpAsync<Unit>>
        {
            public Var<string> vStatus;

            [DebuggerNonUserCode]
            internal CampaignEngineStartResultHandler(Var<string> vStatus)
            {
                this.vStatus = vStatus;
            }

            public override FSharpAsync<Unit> Invoke(bool scheduled)
            {
                string str;
                if (scheduled)
                {
                    str = "";
                }
                else
                {
                    str = "Failed to schedule campaign engine start";
                }
                Var.Set<string>(vStatus, str);
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
            }
        }

        /// <summary>
        /// Runs the campaign engine start computation, then passes its bool to
        /// CampaignEngineStartResultHandler.
        /// </summary>
        [Serializable]
        internal sealed class BindCampaignEngineStartResultAsync : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpAsync<bool> computation;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<bool, FSharpAsync<Unit>> binder;

            [DebuggerNonUserCode]
            internal BindCampaignEngineStartResultAsync(FSharpAsync<bool> computation, FSharpFunc<bool, FSharpAsync<Unit>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
            {
                return AsyncPrimitives.Bind<Unit, bool>(ctxt, this.computation, this.binder);
            }
        }

        /// <summary>
        /// Continuation for the schedule fetch: it stores the fetched entries, each a (string, int)
        /// pair plus two strings, into the list Var.
        /// </summary>
        [Serializable]
        internal sealed class ScheduleListSetter : FSharpFunc<FSharpList<Tuple<Tuple<string, int>, string, string>>, FSharpAsync<Unit>>
        {
            public Var<FSharpList<Tuple<Tuple<string, int>, string, string>>> vList;

            [DebuggerNonUserCode]
            internal ScheduleListSetter(Var<FSharpList<Tuple<Tuple<string, int>, string, string>>> vList)
            {
                this.vList = vList;
            }

            public override FSharpAsync<Unit> Invoke(FSharpList<Tuple<Tuple<string, int>, string, string>> entries)
            {
                // Replaces the whole list instead of merging, so entries the server no longer
                // returns disappear from bound views.
                Var.Set<FSharpList<Tuple<Tuple<string, int>, string, string>>>(this.vList, entries);
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
            }
        }

        /// <summary>
        /// Pairs the schedule-list computation with ScheduleListSetter, so the list Var is written
        /// only after the server result arrives.
        /// </summary>
        [Serializable]
        internal sealed class BindScheduleFetchAsync : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpAsync<FSharpList<Tuple<Tuple<string, int>, string, string>>> computation;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<FSharpList<Tuple<Tuple<string, int>, string, string>>, FSharpAsync<Unit>> binder;

            [DebuggerNonUserCode]
            internal BindScheduleFetchAsync(FSharpAsync<FSharpList<Tuple<Tuple<string, int>, string, string>>> computation, FSharpFunc<FSharpList<Tuple<Tuple<string, int>, string, string>>, FSharpAsync<Unit>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
            {
                return AsyncPrimitives.Bind<Unit, FSharpList<Tuple<Tuple<string, int>, string, string>>>(ctxt, this.computation, this.binder);
            }
        }

        /// <summary>
        /// Produces a reload workflow on demand; each call builds a new computation and Bind
        /// wrapper around the same vList.
        /// </summary>
        [Serializable]
        internal sealed class ScheduleFetcher : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            public Var<FSharpList<Tuple<Tuple<string, int>, string, string>>> vList;

            [DebuggerNonUserCode]
            internal ScheduleFetcher(Var<FSharpList<Tuple<Tuple<string, int>, string, string>>> vList)
            {
                this.vList = vList;
            }

            /// <summary>
            /// Server.listScheduledMissions is called on every invocation, so each reload starts from a fresh
            /// call. vList is set only after that call completes.
            /// </summary>
            public override FSharpAsync<Unit> Invoke(Unit unitVar)
            {
                FSharpAsync<FSharpList<Tuple<Tuple<string, int>, string, string>>> computation = Server.listScheduledMissions();
                FSharpFunc<FSharpList<Tuple<Tuple<string, int>, string, string>>, FSharpAsync<Unit>> binder = new ScheduleListSetter(this.vList);
                // MakeAsync wraps the Bind into an F# async, so the chained steps run when the
                // returned workflow is started.
                return AsyncPrimitives.MakeAsync<Unit>(new BindScheduleFetchAsync(computation, binder));
            }
        }

        /// <summary>
        /// Ignores its unit argument and returns the stored workflow every time; the same workflow
        /// object is reused on every call.
        /// </summary>
        [Serializable]
        internal sealed class ConstantAsync : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpAsync<Unit> computation;

            [DebuggerNonUserCode]
            internal ConstantAsync(FSharpAsync<Unit> computation)
            {
                this.computation = computation;
            }

            public override FSharpAsync<Unit> Invoke(Unit unitVar)
            {
                return this.computation;
            }
        }

        /// <summary>
        /// Chains two unit workflows in order, with the Bind that Invoke performs.
        /// </summary>
        [Serializable]
        internal sealed class SequenceAsync : FSharpFunc<AsyncActivation<Unit>, AsyncReturn>
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpAsync<Unit> computation;
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            public FSharpFunc<Unit, FSharpAsync<Unit>> binder;

            [DebuggerNonUserCode]
            internal SequenceAsync(FSharpAsync<Unit> computation, FSharpFunc<Unit, FSharpAsync<Unit>> binder)
            {
                this.computation = computation;
                this.binder = binder;
            }

            /// <summary>
            /// binder starts only after computation finishes. It is skipped if computation fails
            /// or is cancelled.
            /// </summary>
            public override AsyncReturn Invoke(AsyncActivation<Unit> ctxt)
            {
                return AsyncPrimitives.Bind<Unit, Unit>(ctxt, this.computation, this.binder);
            }
        }

        [Serializable]
        internal sealed partial class AddEntryWorkflow : FSharpFunc<Unit, FSharpAsync<Unit>>
        {
            /// <summary>
            /// These fields hold references to the reactive Vars given to the constructor, so
            /// anything this workflow writes is seen by every view bound to the same Var.
            /// </summary>
            public Var<string> vInstance;
            public Var<string> vTime;
            public Var<string> vMission;
            public Var<string> vReason;
            public Var<string> vBroadcast;
            public Var<string> vStatus;
            public Var<FSharpList<Tuple<Tuple<string, int>, string, string>>> vList;
            public Var<SturmovikServerControl.Client.ScheduledEvent> vChoice;

            /// <summary>
            /// Only stores the eight Var references; nothing is read or written until the workflow
            /// is invoked.
            /// </summary>
            [DebuggerNonUserCode]
            internal AddEntryWorkflow(Var<string> vInstance, Var<string> vTime, Var<string> vMission, Var<string> vReason, Var<string> vBroadcast, Var<string> vStatus, Var<FSharpList<Tuple<Tuple<string, int>, string, string>>> vList, Var<SturmovikServerControl.Client.ScheduledEvent> vChoice)
            {
                this.vInstance = vInstance;
                this.vTime = vTime;
                this.vMission = vMission;
                this.vReason = vReason;
                this.vBroadcast = vBroadcast;
                this.vStatus = vStatus;
                this.vList = vList;
                this.vChoice = vChoice;
            }
        }
    }
}
