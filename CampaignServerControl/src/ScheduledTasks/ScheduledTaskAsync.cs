/*
 * Supplies F# function objects that build async workflows over ScheduledTask values with the
 * default async builder. ReturnTaskFunc lifts a task into a workflow that just yields it.
 * BindTaskFunc and BindContinuationFunc each hold an async in fields and, when invoked with unit,
 * bind it to a continuation. BindTaskFunc uses ReturnTaskFunc as that continuation, so the stored
 * workflow's task comes back unchanged. Nothing is built until Invoke is called, so the caller
 * chooses when the bound workflow is created.
 */
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
namespace ScheduledTasks
{
    internal static class ScheduledTaskAsync
    {
        [global::System.Serializable]
        internal sealed class ReturnTaskFunc : FSharpFunc<CampaignServerControl.Api.ScheduledTask, FSharpAsync<CampaignServerControl.Api.ScheduledTask>>
        {
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal ReturnTaskFunc()
            {
            }
            /// <summary>
            /// Wraps the given task in a workflow that produces it without other work, and
            /// BindTaskFunc uses it as its continuation.
            /// </summary>
            public override FSharpAsync<CampaignServerControl.Api.ScheduledTask> Invoke(CampaignServerControl.Api.ScheduledTask task)
            {
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Return<CampaignServerControl.Api.ScheduledTask>(task);
            }
        }
        [global::System.Serializable]
        internal sealed class BindTaskFunc : FSharpFunc<Unit, FSharpAsync<CampaignServerControl.Api.ScheduledTask>>
        {
            /// <summary>
            /// Public and mutable, so the workflow bound is whatever this field holds when Invoke
            /// runs.
            /// </summary>
            public FSharpAsync<CampaignServerControl.Api.ScheduledTask> Task;
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal BindTaskFunc(FSharpAsync<CampaignServerControl.Api.ScheduledTask> task)
            {
                this.Task = task;
            }
            public override FSharpAsync<CampaignServerControl.Api.ScheduledTask> Invoke(Unit unitVar)
            {
                // Each call allocates a fresh ReturnTaskFunc, and the result runs Task and yields
                // the same ScheduledTask it produced.
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Bind<CampaignServerControl.Api.ScheduledTask, CampaignServerControl.Api.ScheduledTask>(Task, new ScheduledTaskAsync.ReturnTaskFunc());
            }
        }
        [global::System.Serializable]
        internal sealed class BindContinuationFunc : FSharpFunc<Unit, FSharpAsync<CampaignServerControl.Api.ScheduledTask>>
        {
            /// <summary>
            /// Receives the task produced by Action and decides the workflow's final result.
            /// </summary>
            public FSharpFunc<CampaignServerControl.Api.ScheduledTask, FSharpAsync<CampaignServerControl.Api.ScheduledTask>> Continuation;
            public FSharpAsync<CampaignServerControl.Api.ScheduledTask> Action;
            [global::System.Diagnostics.DebuggerNonUserCode]
            internal BindContinuationFunc(FSharpFunc<CampaignServerControl.Api.ScheduledTask, FSharpAsync<CampaignServerControl.Api.ScheduledTask>> continuation, FSharpAsync<CampaignServerControl.Api.ScheduledTask> action)
            {
                this.Continuation = continuation;
                this.Action = action;
            }
            public override FSharpAsync<CampaignServerControl.Api.ScheduledTask> Invoke(Unit unitVar)
            {
                // Runs the stored action, then hands the task it yields to the continuation.
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Bind<CampaignServerControl.Api.ScheduledTask, CampaignServerControl.Api.ScheduledTask>(Action, Continuation);
            }
        }
    }
}
