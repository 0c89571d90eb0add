/*
 * Exposes three remote calls for server instances, each returning an F# async that defers its C#
 * task-based body until it is started. The player list call finds the instance in
 * ServerState.MessageQueues, sends a PlayerListRequest through that queue, records the returned
 * names and ids in UserStore and returns them as a list. The two scheduling calls first resolve
 * the logged-in user from the remoting context and, only for admins, post an action to
 * ServerState.Scheduler, returning the post result as a bool. Lookup, admin and validation
 * failures are logged and answered with an empty list or false.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

using WebSharper;
using WebSharper.Web;

using RConClient;
using Schedule;

using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using static SturmovikServerControl.Entry;

namespace SturmovikServerControl
{
    public static partial class Server
    {
        /*
         * Get player list for instance.
         */
        [Remote]
        public static FSharpAsync<FSharpList<Tuple<string, string>>> getPlayerList(string instance)
        {
            // run does the work, and the Delay wrapper below calls it afresh each time the
            // returned async is started, not when getPlayerList itself is invoked.
            async Task<FSharpList<Tuple<string, string>>> run()
            {
                if (ServerState.MessageQueues.TryGetValue(instance, out var queue))
                {
                    // The request is passed as a lazy value, so it is only built when it is
                    // forced; awaiting turns the resulting F# async into a task.
                    var optArr = await FSharpAsync.StartAsTask(
                        queue.Run(LazyExtensions.Create<FSharpAsync<FSharpOption<PlayerData[]>>>(new PlayerListRequest(queue))),
                        null, null);
                    // F# None is null in C#, so these checks send a missing outer or inner result
                    // to the failure branch.
                    if (optArr != null && optArr.Value != null)
                    {
                        var players = optArr.Value.Value;
                        verbose("Server.getPlayerList", PrintfModule.PrintFormatToStringThen<FSharpFunc<PlayerData[], string>>(
                            new PrintfFormat<FSharpFunc<PlayerData[], string>, Unit, string, string, PlayerData[]>("%A")).Invoke(players));
                        // Each player becomes a (Name, PlayerId) pair in the original order; the
                        // same array is both recorded as seen and returned.
                        var tupleArr = players.Select(pd => new Tuple<string, string>(pd.Name, pd.PlayerId)).ToArray();
                        UserStore.RecordSeen(tupleArr);
                        return ListModule.OfArray(tupleArr);
                    }
                    else
                    {
                        info("Server.getPlayerList", "Failed to retrieve player list");
                        return FSharpList<Tuple<string, string>>.Empty;
                    }
                }
                else
                {
                    error("Server.getPlayerList", $"No such server instance {instance}");
                    return FSharpList<Tuple<string, string>>.Empty;
                }
            }
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(
                FSharpFunc<Unit, FSharpAsync<FSharpList<Tuple<string, string>>>>.FromConverter(_ => FSharpAsync.AwaitTask(run())));
        }

        [Remote]
        public static FSharpAsync<bool> scheduleMission(string instance, string time, string filename)
        {
            // The remoting context is read when the remote call is made, because run only executes
            // later, once the returned async starts.
            var context = WebSharper.Web.Remoting.GetContext();
            async Task<bool> run()
            {
                if (ServerState.MessageQueues.TryGetValue(instance, out var queue))
                {
                    info("Server.scheduleMission", $"time = {time}, filename = {filename}");
                    var uid = await FSharpAsync.StartAsTask(context.UserSession.GetLoggedInUser(), null, null);

                    Func<bool> check = () =>
                    {
                        // Only admins may schedule; anyone else gets false and the scheduler is
                        // never touched.
                        if (ServerState.isAdmin(uid))
                        {
                            char[] invalid_path_chars = Path.GetInvalidPathChars();
                            // Any invalid path character anywhere in filename rejects the request;
                            // for example, a name containing the null character never reaches the
                            // scheduler.
                            var invalid_char_in_filename = invalid_path_chars
                                .Any(c => filename.Contains(c.ToString(CultureInfo.InvariantCulture)));
                            if (!invalid_char_in_filename)
                            {
                                // The bool from TryPost is returned as is, and the last argument
                                // is a description that names the file.
                                return ServerState.Scheduler.TryPost(instance, time, ScheduledAction.NewOpenSDS(filename), $"Open SDS '{filename}'");
                            }
                            else
                            {
                                info("Server.scheduledMission", "Invalid char in path/filename");
                                return false;
                            }
                        }
                        else
                        {
                            info("Server.scheduledMission", "User not admin");
                            return false;
                        }
                    };
                    return check();
                }
                else
                {
                    error("Server.scheduleMission", $"No such server instance {instance}");
                    return false;
                }
            }
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(
                FSharpFunc<Unit, FSharpAsync<bool>>.FromConverter(_ => FSharpAsync.AwaitTask(run())));
        }

        [Remote]
        public static FSharpAsync<bool> scheduleBroadcast(string instance, string time, string message)
        {
            var context = WebSharper.Web.Remoting.GetContext();
            async Task<bool> run()
            {
                // Unlike scheduleMission, no instance lookup happens here, so whether the instance
                // exists is left to TryPost.
                var uid = await FSharpAsync.StartAsTask(context.UserSession.GetLoggedInUser(), null, null);

                Func<bool> check = () =>
                {
                    if (ServerState.isAdmin(uid))
                    {
                        // The message is posted without any content check, under the fixed
                        // description "Broadcast".
                        return ServerState.Scheduler.TryPost(instance, time, ScheduledAction.NewBroadcast(message), "Broadcast");
                    }
                    else
                    {
                        info("Server.scheduleBroadcast", "User not admin");
                        return false;
                    }
                };
                return check();
            }
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(
                FSharpFunc<Unit, FSharpAsync<bool>>.FromConverter(_ => FSharpAsync.AwaitTask(run())));
        }
    }
}
