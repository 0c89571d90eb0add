/*
 * Builds by hand the F# async workflows that ask one named server instance, over its RCon message
 * queue, for a status text, a steps-per-second figure or its player list. A lookup closure finds
 * the instance's ClientMessageQueue in ServerState.MessageQueues. When the queue is found, the
 * lookup delays a query workflow and wraps it in a try-with whose handler passes any exception to
 * failedStatus or failedSps. The query workflow runs the client request through Queue.Run, which
 * yields an option, and binds that option to a converter that logs it and maps it to the final
 * value. Small continuation classes each finish a workflow with one fixed or captured value.
 */
namespace SturmovikServerControl
{
    using System;
    using Microsoft.FSharp.Core;
    using Microsoft.FSharp.Control;
    using Microsoft.FSharp.Collections;
    using RConClient;
    using static SturmovikServerControl.Entry;

    public static partial class Server {
        internal sealed partial class ServerStatusRequest : FSharpFunc<Unit, FSharpAsync<int>> {
            /// <summary>
            /// Keeps the queue so that Invoke can reach its Client when the lazy request is forced.
            /// </summary>
            internal ServerStatusRequest(ClientMessageQueue queue) {
                this.Queue = queue;
            }

            /// <summary>
            /// Returns the client's raw status code unchanged; StatusToText later turns the code
            /// into text.
            /// </summary>
            public override FSharpAsync<int> Invoke(Unit unit) {
                return Queue.Client.ServerStatus();
            }
        }

        [Serializable]
        internal sealed class StringResultContinuation : FSharpFunc<AsyncActivation<string>, AsyncReturn> {
            public string value;

            internal StringResultContinuation(string value) {
                this.value = value;
            }

            /// <summary>
            /// Finishes the async at once with the text captured at construction; nothing else is
            /// awaited.
            /// </summary>
            public override AsyncReturn Invoke(AsyncActivation<string> ctxt) {
                return ctxt.OnSuccess(value);
            }
        }

        [Serializable]
        internal sealed class StatusToText : FSharpFunc<FSharpOption<int>, FSharpAsync<string>> {
            internal StatusToText() {
            }

            /// <summary>
            /// Logs the raw option, then maps it to text. For example, Some 1 gives "Running a
            /// mission", Some 7 gives "Not running a mission", Some 3 gives "Has encountered an
            /// error" and None gives "Unreachable".
            /// </summary>
            public override FSharpAsync<string> Invoke(FSharpOption<int> response) {
                info("getStatus", ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<FSharpOption<int>, string>, Unit, string, string>("Status response: %A")).Invoke(response));
                string status;
                // A null FSharpOption is F#'s None, which here comes back from Queue.Run when it
                // produced no status value.
                if (response == null) {
                    status = "Unreachable";
                }
                else {
                    // Only codes 1 and 7 have their own text; every other code, including 0 and
                    // negative values, falls to the error text.
                    switch (response.Value) {
                        case 1:
                            status = "Running a mission";
                            break;
                        case 7:
                            status = "Not running a mission";
                            break;
                        default:
                            status = "Has encountered an error";
                            break;
                    }
                }
                // Wraps the chosen text in an async so that the result fits the binder type that
                // StatusBind expects.
                return AsyncPrimitives.MakeAsync<string>(new StringResultContinuation(status));
            }
        }

        [Serializable]
        internal sealed class StatusBind : FSharpFunc<AsyncActivation<string>, AsyncReturn> {
            public FSharpAsync<FSharpOption<int>> computation;
            public FSharpFunc<FSharpOption<int>, FSharpAsync<string>> binder;

            internal StatusBind(FSharpAsync<FSharpOption<int>> computation, FSharpFunc<FSharpOption<int>, FSharpAsync<string>> binder) {
                this.computation = computation;
                this.binder = binder;
            }

            /// <summary>
            /// Runs the status computation and, once it succeeds, feeds its option result to the
            /// binder, which here is StatusToText.
            /// </summary>
            public override AsyncReturn Invoke(AsyncActivation<string> ctxt) {
                return AsyncPrimitives.Bind<string, FSharpOption<int>>(ctxt, computation, binder);
            }
        }

        [Serializable]
        internal sealed class StatusQueryWorkflow : FSharpFunc<Unit, FSharpAsync<string>> {
            public ClientMessageQueue Queue;

            internal StatusQueryWorkflow(ClientMessageQueue queue) {
                this.Queue = queue;
            }

            /// <summary>
            /// Runs only when the delayed workflow starts, so the request is not queued before the
            /// caller runs the returned async.
            /// </summary>
            public override FSharpAsync<string> Invoke(Unit unit) {
                // The request is wrapped in a lazy value, so Queue.Run decides when
                // ServerStatusRequest.Invoke actually calls the client.
                FSharpAsync<FSharpOption<int>> statusQuery = Queue.Run<int>(LazyExtensions.Create<FSharpAsync<int>>(new ServerStatusRequest(Queue)));
                FSharpFunc<FSharpOption<int>, FSharpAsync<string>> toText = new StatusToText();
                // Chains the queued request into StatusToText as one async that yields the final
                // status text.
                return AsyncPrimitives.MakeAsync<string>(new StatusBind(statusQuery, toText));
            }
        }

        [Serializable]
        internal sealed class FailedStatusResult : FSharpFunc<AsyncActivation<string>, AsyncReturn> {
            internal FailedStatusResult() {
            }

            /// <summary>
            /// Completes with a fixed failure text instead of propagating an error.
            /// </summary>
            public override AsyncReturn Invoke(AsyncActivation<string> ctxt) {
                return ctxt.OnSuccess("Failed to get status");
            }
        }

        [Serializable]
        internal sealed class StatusErrorHandler : FSharpFunc<Exception, FSharpOption<FSharpAsync<string>>> {
            internal StatusErrorHandler() {
            }

            /// <summary>
            /// Every exception is caught, because Some is always returned; the replacement async
            /// comes from failedStatus.
            /// </summary>
            public override FSharpOption<FSharpAsync<string>> Invoke(Exception exception) {
                return FSharpOption<FSharpAsync<string>>.Some(failedStatus(exception));
            }
        }

        [Serializable]
        internal sealed class StatusTryWith : FSharpFunc<AsyncActivation<string>, AsyncReturn> {
            public FSharpAsync<string> computation;

            internal StatusTryWith(FSharpAsync<string> computation) {
                this.computation = computation;
            }

            /// <summary>
            /// Runs the delayed status workflow and lets StatusErrorHandler handle any exception it
            /// raises.
            /// </summary>
            public override AsyncReturn Invoke(AsyncActivation<string> ctxt) {
                return AsyncPrimitives.TryWith<string>(ctxt, computation, new StatusErrorHandler());
            }
        }

        [Serializable]
        internal sealed class MissingInstanceResult : FSharpFunc<AsyncActivation<string>, AsyncReturn> {
            internal MissingInstanceResult() {
            }

            /// <summary>
            /// Completes with a fixed message when the requested instance name has no queue.
            /// </summary>
            public override AsyncReturn Invoke(AsyncActivation<string> ctxt) {
                return ctxt.OnSuccess("Server instance not found");
            }
        }

        [Serializable]
        internal sealed class StatusLookup : FSharpFunc<Unit, FSharpAsync<string>> {
            public string instance;

            internal StatusLookup(string instance) {
                this.instance = instance;
            }

            /// <summary>
            /// Entry point for one status query. It looks up the queue first and builds the guarded
            /// workflow only when the instance exists.
            /// </summary>
            public override FSharpAsync<string> Invoke(Unit unit) {
                ClientMessageQueue queue = null;
                // The instance name is the dictionary key; a name with no entry leads to the error
                // log and the fixed not-found result below.
                bool found = ServerState.MessageQueues.TryGetValue(instance, out queue);
                if (found) {
                    // Delay keeps the query from running until the returned async is started, so
                    // building it has no side effect on the queue.
                    FSharpAsync<string> query = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<string>(new StatusQueryWorkflow(queue));
                    return AsyncPrimitives.MakeAsync<string>(new StatusTryWith(query));
                }
                // Logs the unknown name before returning; this path still succeeds with a text
                // result rather than failing the async.
                error("getStatus", ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<string, string>, Unit, string, string>("No such server instance %s")).Invoke(instance));
                return AsyncPrimitives.MakeAsync<string>(new MissingInstanceResult());
            }
        }

        [Serializable]
        internal sealed class StepsPerSecondRequest : FSharpFunc<Unit, FSharpAsync<StepPerSecData>> {
            public ClientMessageQueue Queue;

            internal StepsPerSecondRequest(ClientMessageQueue queue) {
                this.Queue = queue;
            }

            /// <summary>
            /// Returns the client's steps-per-second record; SpsToFloat keeps only its Current
            /// field.
            /// </summary>
            public override FSharpAsync<StepPerSecData> Invoke(Unit unit) {
                return Queue.Client.GetSPS();
            }
        }

        [Serializable]
        internal sealed class NoSpsResult : FSharpFunc<AsyncActivation<float>, AsyncReturn> {
            internal NoSpsResult() {
            }

            /// <summary>
            /// Completes with -1, the value these SPS workflows use to mean no reading.
            /// </summary>
            public override AsyncReturn Invoke(AsyncActivation<float> ctxt) {
                return ctxt.OnSuccess(-1f);
            }
        }

        [Serializable]
        internal sealed class SpsValueResult : FSharpFunc<AsyncActivation<float>, AsyncReturn> {
            public float value;

            internal SpsValueResult(float value) {
                this.value = value;
            }

            public override AsyncReturn Invoke(AsyncActivation<float> ctxt) {
                return ctxt.OnSuccess(value);
            }
        }

        [Serializable]
        internal sealed class SpsToFloat : FSharpFunc<FSharpOption<StepPerSecData>, FSharpAsync<float>> {
            internal SpsToFloat() {
            }

            /// <summary>
            /// Logs the raw option, then yields Current when a record is present. For example, a
            /// record with Current 42.5 gives 42.5, while None gives -1.
            /// </summary>
            public override FSharpAsync<float> Invoke(FSharpOption<StepPerSecData> response) {
                info("getSps", ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<FSharpOption<StepPerSecData>, string>, Unit, string, string>("SPS: %A")).Invoke(response));
                // A null option means Queue.Run returned no record, so the fixed -1 continuation
                // is used.
                if (response == null) {
                    return AsyncPrimitives.MakeAsync<float>(new NoSpsResult());
                }
                StepPerSecData sps = response.Value;
                float current = sps.Current;
                return AsyncPrimitives.MakeAsync<float>(new SpsValueResult(current));
            }
        }

        [Serializable]
        internal sealed class SpsBind : FSharpFunc<AsyncActivation<float>, AsyncReturn> {
            public FSharpAsync<FSharpOption<StepPerSecData>> computation;
            public FSharpFunc<FSharpOption<StepPerSecData>, FSharpAsync<float>> binder;

            internal SpsBind(FSharpAsync<FSharpOption<StepPerSecData>> computation, FSharpFunc<FSharpOption<StepPerSecData>, FSharpAsync<float>> binder) {
                this.computation = computation;
                this.binder = binder;
            }

            /// <summary>
            /// Runs the queued SPS computation and passes its option result to SpsToFloat.
            /// </summary>
            public override AsyncReturn Invoke(AsyncActivation<float> ctxt) {
                return AsyncPrimitives.Bind<float, FSharpOption<StepPerSecData>>(ctxt, computation, binder);
            }
        }

        [Serializable]
        internal sealed class SpsQueryWorkflow : FSharpFunc<Unit, FSharpAsync<float>> {
            public ClientMessageQueue Queue;

            internal SpsQueryWorkflow(ClientMessageQueue queue) {
                this.Queue = queue;
            }

            /// <summary>
            /// Same shape as the status workflow: it queues a lazy GetSPS request, then binds the
            /// result to the float converter.
            /// </summary>
            public override FSharpAsync<float> Invoke(Unit unit) {
                FSharpAsync<FSharpOption<StepPerSecData>> spsQuery = Queue.Run<StepPerSecData>(LazyExtensions.Create<FSharpAsync<StepPerSecData>>(new StepsPerSecondRequest(Queue)));
                FSharpFunc<FSharpOption<StepPerSecData>, FSharpAsync<float>> toFloat = new SpsToFloat();
                return AsyncPrimitives.MakeAsync<float>(new SpsBind(spsQuery, toFloat));
            }
        }

        [Serializable]
        internal sealed class DefaultSpsResult : FSharpFunc<AsyncActivation<float>, AsyncReturn> {
            internal DefaultSpsResult() {
            }

            /// <summary>
            /// Also completes with -1, the same sentinel as the no-record and fallback cases.
            /// </summary>
            public override AsyncReturn Invoke(AsyncActivation<float> ctxt) {
                return ctxt.OnSuccess(-1f);
            }
        }

        [Serializable]
        internal sealed class SpsErrorHandler : FSharpFunc<Exception, FSharpOption<FSharpAsync<float>>> {
            internal SpsErrorHandler() {
            }

            /// <summary>
            /// Catches every exception and replaces the workflow's result with the async that
            /// failedSps returns.
            /// </summary>
            public override FSharpOption<FSharpAsync<float>> Invoke(Exception exception) {
                return FSharpOption<FSharpAsync<float>>.Some(failedSps(exception));
            }
        }

        [Serializable]
        internal sealed class SpsTryWith : FSharpFunc<AsyncActivation<float>, AsyncReturn> {
            public FSharpAsync<float> computation;

            internal SpsTryWith(FSharpAsync<float> computation) {
                this.computation = computation;
            }

            /// <summary>
            /// Guards the delayed SPS workflow so that an exception is turned into failedSps's
            /// result rather than escaping.
            /// </summary>
            public override AsyncReturn Invoke(AsyncActivation<float> ctxt) {
                return AsyncPrimitives.TryWith<float>(ctxt, computation, new SpsErrorHandler());
            }
        }

        [Serializable]
        internal sealed class FallbackSpsResult : FSharpFunc<AsyncActivation<float>, AsyncReturn> {
            internal FallbackSpsResult() {
            }

            /// <summary>
            /// The result for an unknown instance name; callers cannot tell it apart from a missing
            /// reading, since both give -1.
            /// </summary>
            public override AsyncReturn Invoke(AsyncActivation<float> ctxt) {
                return ctxt.OnSuccess(-1f);
            }
        }

        [Serializable]
        internal sealed class SpsLookup : FSharpFunc<Unit, FSharpAsync<float>> {
            public string instance;

            internal SpsLookup(string instance) {
                this.instance = instance;
            }

            /// <summary>
            /// Entry point for one SPS query. It mirrors StatusLookup, with -1 in place of the
            /// not-found text.
            /// </summary>
            public override FSharpAsync<float> Invoke(Unit unit) {
                ClientMessageQueue queue = null;
                bool found = ServerState.MessageQueues.TryGetValue(instance, out queue);
                if (found) {
                    FSharpAsync<float> query = ExtraTopLevelOperators.DefaultAsyncBuilder.Delay<float>(new SpsQueryWorkflow(queue));
                    return AsyncPrimitives.MakeAsync<float>(new SpsTryWith(query));
                }
                // Logs the unknown instance under the getSps tag and then returns -1 through
                // FallbackSpsResult.
                error("getSps", ExtraTopLevelOperators.PrintFormatToString(new PrintfFormat<FSharpFunc<string, string>, Unit, string, string>("No such server instance %s")).Invoke(instance));
                return AsyncPrimitives.MakeAsync<float>(new FallbackSpsResult());
            }
        }

        [Serializable]
        internal sealed class PlayerListRequest : FSharpFunc<Unit, FSharpAsync<FSharpOption<PlayerData[]>>> {
            public ClientMessageQueue Queue;

            internal PlayerListRequest(ClientMessageQueue queue) {
                this.Queue = queue;
            }

            /// <summary>
            /// GetPlayerList itself returns an option, so after Queue.Run wraps it the binder
            /// receives an option nested inside an option.
            /// </summary>
            public override FSharpAsync<FSharpOption<PlayerData[]>> Invoke(Unit unit) {
                return Queue.Client.GetPlayerList();
            }
        }

        [Serializable]
        internal sealed class PlayerListResult : FSharpFunc<AsyncActivation<FSharpList<Tuple<string, string>>>, AsyncReturn> {
            public FSharpList<Tuple<string, string>> players;

            internal PlayerListResult(FSharpList<Tuple<string, string>> players) {
                this.players = players;
            }

            /// <summary>
            /// Completes the workflow with the list of string pairs captured at construction.
            /// </summary>
            public override AsyncReturn Invoke(AsyncActivation<FSharpList<Tuple<string, string>>> ctxt) {
                return ctxt.OnSuccess(players);
            }
        }

        [Serializable]
        internal sealed class PlayerListValueResult : FSharpFunc<AsyncActivation<FSharpList<Tuple<string, string>>>, AsyncReturn> {
            public FSharpList<Tuple<string, string>> value;

            internal PlayerListValueResult(FSharpList<Tuple<string, string>> value) {
                this.value = value;
            }

            /// <summary>
            /// Completes with the captured list as it stands; an empty list is passed on unchanged.
            /// </summary>
            public override AsyncReturn Invoke(AsyncActivation<FSharpList<Tuple<string, string>>> ctxt) {
                return ctxt.OnSuccess(value);
            }
        }

        [Serializable]
        internal sealed partial class PlayerListBinder : FSharpFunc<FSharpOption<FSharpOption<PlayerData[]>>, FSharpAsync<FSharpList<Tuple<string, string>>>> {
            /// <summary>
            /// The input is a nested option: the outer layer comes from Queue.Run and the inner one
            /// from GetPlayerList's own result type.
            /// </summary>
            internal PlayerListBinder() {
            }
        }
    }
}
