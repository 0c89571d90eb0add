/*
 * A two-case scheduling value: either a task with a trigger time, an asynchronous action that
 * yields the next ScheduledTask, and a description, or the single shared NoTask value. The
 * FSharp.Core mapping attributes let F# code match on it as a union, with SomeTask as case 0 and
 * NoTask as case 1. SomeTaskNow builds a task due immediately. ContinueWith wraps a task's action
 * with a continuation and passes NoTask through unchanged. The nested debug-view classes control
 * what a debugger shows for each case.
 */
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;

namespace CampaignServerControl.Api
{
    [Serializable, StructLayout(LayoutKind.Auto, CharSet = CharSet.Auto), DebuggerDisplay("{__DebugDisplay(),nq}"), CompilationMapping(SourceConstructFlags.SumType)]
    public abstract class ScheduledTask
    {
        /// <summary>
        /// The one NoTask instance, created once and handed out by the NoTask property so callers
        /// never allocate an empty case.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        internal static readonly ScheduledTask _unique_NoTask = new _NoTask();

        /// <summary>
        /// some task
        /// </summary>
        /// <param name="item1">trigger time</param>
        /// <param name="item2">action</param>
        /// <param name="item3">description</param>
        [CompilationMapping(SourceConstructFlags.UnionCase, 0)]
        public static ScheduledTask NewSomeTask(DateTime item1, FSharpAsync<ScheduledTask> item2, string item3) => new SomeTask(item1, item2, item3);

        /// <summary>
        /// Case tests are type checks, so they need no Tag lookup.
        /// </summary>
        [DebuggerNonUserCode, DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsSomeTask => this is SomeTask;

        [DebuggerNonUserCode, DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public static ScheduledTask NoTask
        {
            [CompilationMapping(SourceConstructFlags.UnionCase, 1)]
            get
            {
                return _unique_NoTask;
            }
        }

        [DebuggerNonUserCode, DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public bool IsNoTask => this is _NoTask;

        /// <summary>
        /// The internal constructor keeps new cases from being derived outside this assembly, so
        /// SomeTask and _NoTask stay the only subclasses shown.
        /// </summary>
        [DebuggerNonUserCode]
        internal ScheduledTask()
        {
        }

        [DebuggerNonUserCode, DebuggerBrowsable(DebuggerBrowsableState.Never)]
        public int Tag
        {
            get
            {
                // Returns 1 only for _NoTask and 0 for every other instance, matching the
                // UnionCase indices 1 and 0.
                return !(this is _NoTask) ? 0 : 1;
            }
        }

        /// <summary>
        /// Formats with the F# "%+0.8A" pattern so the debugger shows the case and its fields, with
        /// nesting depth limited.
        /// </summary>
        [SpecialName, DebuggerNonUserCode]
        internal object __DebugDisplay() => ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<ScheduledTask, string>>(new PrintfFormat<FSharpFunc<ScheduledTask, string>, Unit, string, string, string>("%+0.8A")).Invoke(this);

        /// <summary>
        /// Uses the full "%+A" structured format rather than a type name, so logs show the case and
        /// its fields.
        /// </summary>
        public override string ToString() => ExtraTopLevelOperators.PrintFormatToString<FSharpFunc<ScheduledTask, string>>(new PrintfFormat<FSharpFunc<ScheduledTask, string>, Unit, string, string, ScheduledTask>("%+A")).Invoke(this);

        /// <summary>
        /// The trigger time is the current UTC time. The given action is wrapped in Delay, so the
        /// wrapper is only built when the resulting async is started. Note the argument order here
        /// is description then action, unlike NewSomeTask.
        /// </summary>
        [CompilationArgumentCounts(new int[] { 1, 1 })]
        public static ScheduledTask SomeTaskNow(string description, FSharpAsync<ScheduledTask> t)
        {
            return NewSomeTask(DateTime.UtcNow, ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(new ScheduledTasks.ScheduledTaskAsync.BindTaskFunc(t)), description);
        }

        /// <summary>
        /// Keeps the trigger time and description and swaps in a deferred action built from cont
        /// and the old action. On NoTask, cont is never used and NoTask itself is returned. For
        /// example, a task due at 10:00 stays due at 10:00 after ContinueWith.
        /// </summary>
        public ScheduledTask ContinueWith(FSharpFunc<ScheduledTask, FSharpAsync<ScheduledTask>> cont)
        {
            if (this is SomeTask)
            {
                var t = (SomeTask)this;
                return NewSomeTask(t.item1, ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(new ScheduledTasks.ScheduledTaskAsync.BindContinuationFunc(cont, t.item2)), t.item3);
            }
            else
            {
                return NoTask;
            }
        }

        [Serializable, SpecialName, DebuggerTypeProxy(typeof(SomeTaskDebugView)), DebuggerDisplay("{__DebugDisplay(),nq}")]
        public class SomeTask : ScheduledTask
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly DateTime item1;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly FSharpAsync<ScheduledTask> item2;

            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal readonly string item3;

            [DebuggerNonUserCode, CompilationMapping(SourceConstructFlags.Field, 0, 0)]
            public DateTime Item1 => item1;

            [DebuggerNonUserCode, CompilationMapping(SourceConstructFlags.Field, 0, 1)]
            public FSharpAsync<ScheduledTask> Item2 => item2;

            [DebuggerNonUserCode, CompilationMapping(SourceConstructFlags.Field, 0, 2)]
            public string Item3 => item3;

            /// <summary>
            /// Internal, so outside code creates this case through NewSomeTask or SomeTaskNow.
            /// </summary>
            [DebuggerNonUserCode]
            internal SomeTask(DateTime item1, FSharpAsync<ScheduledTask> item2, string item3)
            {
                this.item1 = item1;
                this.item2 = item2;
                this.item3 = item3;
            }
        }

        [Serializable, SpecialName, DebuggerTypeProxy(typeof(NoTaskDebugView)), DebuggerDisplay("{__DebugDisplay(),nq}")]
        internal class _NoTask : ScheduledTask
        {
            [DebuggerNonUserCode]
            internal _NoTask()
            {
            }
        }

        /// <summary>
        /// Because the raw fields are hidden from the debugger, this proxy shows them as Item1 to
        /// Item3 when a SomeTask is inspected.
        /// </summary>
        [SpecialName]
        internal class SomeTaskDebugView
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal SomeTask _obj;

            [DebuggerNonUserCode]
            public SomeTaskDebugView(SomeTask obj)
            {
                _obj = obj;
            }

            [DebuggerNonUserCode, CompilationMapping(SourceConstructFlags.Field, 0, 0)]
            public DateTime Item1 => _obj.item1;

            [DebuggerNonUserCode, CompilationMapping(SourceConstructFlags.Field, 0, 1)]
            public FSharpAsync<ScheduledTask> Item2 => _obj.item2;

            [DebuggerNonUserCode, CompilationMapping(SourceConstructFlags.Field, 0, 2)]
            public string Item3 => _obj.item3;
        }

        /// <summary>
        /// NoTask has no fields, so its proxy only holds the instance and shows nothing more.
        /// </summary>
        [SpecialName]
        internal class NoTaskDebugView
        {
            [DebuggerBrowsable(DebuggerBrowsableState.Never)]
            internal _NoTask _obj;

            [DebuggerNonUserCode]
            public NoTaskDebugView(_NoTask obj)
            {
                _obj = obj;
            }
        }
    }
}
