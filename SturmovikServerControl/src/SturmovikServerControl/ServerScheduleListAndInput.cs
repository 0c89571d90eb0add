/*
 * Provides remote endpoints that list and cancel scheduled missions and that forward console input
 * to a running server instance. The endpoints log first. Most then return an F# async built with
 * DelayAsync and BindAsync, so the lookups, the logged-in user check and the queued client call
 * happen only when that async runs. Scheduled actions are read from ServerState.Scheduler and
 * turned into (server, index) keys with display text. Input goes through the instance's
 * ClientMessageQueue, and only after an admin check. sendOffLoadServerInput looks up an instance's
 * configured offload input and hands it to sendServerInput.
 */
using System;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using RConClient;
using WebSharper;
using WebSharper.Web;
using static SturmovikServerControl.Entry;

namespace SturmovikServerControl
{
    public static partial class Server
    {
        /// <summary>
        /// Wraps body in Delay so it is not invoked until the async is started, which defers every
        /// dictionary lookup and scheduler read to run time.
        /// </summary>
        private static FSharpAsync<T> DelayAsync<T>(Func<FSharpAsync<T>> body)
        {
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(
                FuncConvert.FromFunc<Unit, FSharpAsync<T>>(_ => body()));
        }

        /// <summary>
        /// Chains computation into binder, whose async yields unit; the endpoints use it to act on
        /// the logged-in user and on the queue's response.
        /// </summary>
        private static FSharpAsync<Unit> BindAsync<T>(FSharpAsync<T> computation, Func<T, FSharpAsync<Unit>> binder)
        {
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Bind(
                computation,
                FuncConvert.FromFunc<T, FSharpAsync<Unit>>(binder));
        }

        /// <summary>
        /// Turns a scheduler entry into the key later passed back for cancellation, the serialized
        /// time and a label; for example ("main", 2, t, "missions/a") gives (("main", 2),
        /// SerializeTime(t), "main: missions/a").
        /// </summary>
        private static Tuple<Tuple<string, int>, string, string> ScheduledActionMapper(Tuple<string, int, DateTime, string> action)
        {
            string server = action.Item1;
            int idx = action.Item2;
            DateTime time = action.Item3;
            string path = action.Item4;
            string timeText = SerializeTime(time);
            return Tuple.Create(Tuple.Create(server, idx), timeText, string.Format("{0}: {1}", server, path));
        }

        [Remote]
        public static FSharpAsync<FSharpList<Tuple<Tuple<string, int>, string, string>>> listScheduledMissions()
        {
            debug(
                "Server.listScheduledMissions",
                "Collecting scheduled missions");
            return DelayAsync(() =>
            {
                // Actions is read inside the delayed body, so the list reflects the scheduler when
                // the async runs, not when listScheduledMissions was called.
                var entries = ListModule.Map(
                    FuncConvert.FromFunc<Tuple<string, int, DateTime, string>, Tuple<Tuple<string, int>, string, string>>(ScheduledActionMapper),
                    ServerState.Scheduler.Actions);
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Return(entries);
            });
        }

        [Rpc]
        public static FSharpAsync<Unit> scheduledMission(Tuple<string, int> idx, IContext context)
        {
            string server = idx.Item1;
            int slotIndex = idx.Item2;
            debug(
                "Server.scheduledMission",
                string.Format("Cancelling scheduled mission {0}, {1}", server, slotIndex));
            return DelayAsync(() =>
                BindAsync(context.UserSession.GetLoggedInUser(), user =>
                {
                    // Non-admins get the same unit result as admins, with only an info log, so the
                    // caller cannot tell whether the cancellation took place.
                    if (ServerState.isAdmin(user))
                    {
                        ServerState.Scheduler.Cancel(server, slotIndex);
                        return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
                    }
                    info("Server.scheduledMission", "User not admin");
                    return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
                }));
        }

        [Rpc]
        public static FSharpAsync<Unit> sendServerInput(string instance, string serverInput, IContext context)
        {
            debug("Server.sendServerInput", string.Format("Instance name: {0}", instance));
            return DelayAsync(() =>
            {
                ClientMessageQueue queue;
                if (ServerState.MessageQueues.TryGetValue(instance, out queue))
                {
                    return BindAsync(context.UserSession.GetLoggedInUser(), user =>
                    {
                        if (ServerState.isAdmin(user))
                        {
                            // The Lazy holds back the ServerInput call so the queue decides when
                            // it starts, and the client comes from the queue itself.
                            var run = queue.Run(new Lazy<FSharpAsync<string>>(() => queue.Client.ServerInput(serverInput)));
                            return BindAsync(run, response =>
                            {
                                verbose("Server.sendServerInput", string.Format("ServerInput response: {0}", response));
                                return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
                            });
                        }
                        info("Server.sendServerInput", "User not admin");
                        return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
                    });
                }
                // An unknown instance is logged as an error and completes with unit before any
                // user check.
                error("Server.sendServerInput", string.Format("No such server instance {0}", instance));
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
            });
        }

        [Rpc]
        public static FSharpAsync<Unit> sendOffLoadServerInput(string instance)
        {
            debug("Server.sendOffLoadServerInput", string.Format("server: {0}", instance));
            // The instance's configured offload input goes through sendServerInput, which checks
            // the queue and the admin when the returned async runs.
            if (ServerState.InstancesByName.TryGetValue(instance, out var configuration))
            {
                return sendServerInput(instance, configuration.OffLoadServerInput, Remoting.GetContext());
            }
            // When the name has no configuration, a completed unit async is returned at once and
            // sendServerInput is never called.
            warning("Server.sendServerInput", "No queue info");
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
        }
    }
}
