/*
 * Remote methods behind the admin page for time, scheduling, login, termination and reserved
 * planes. Each takes the remoting context while the call is being served and defers its work
 * through DelayAsync or Delay. The admin-only methods look up the session's logged-in user and
 * check it with ServerState.isAdmin before acting. The schedule methods share scheduleForAdmin,
 * which also requires a campaign for campaign actions and returns Scheduler.TryPost's answer to
 * the browser.
 */
using System;
using System.Globalization;
using System.Threading.Tasks;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Schedule;
using WebSharper;
using WebSharper.Web;
using static SturmovikServerControl.Entry;

namespace SturmovikServerControl
{
    public static partial class Server
    {
        /// <summary>Completed when the admin asks the controller to end; Entry.main waits on it.</summary>
        internal static readonly TaskCompletionSource<bool> Termination = new TaskCompletionSource<bool>();

        /// <summary>"yyyy/MM/dd HH:mm", the form the time input reads.</summary>
        public static string SerializeTime(DateTime time)
        {
            // The invariant culture keeps the slashes and colons whatever the server's locale.
            // Seconds are dropped, so the times shown have minute precision.
            return time.ToString("yyyy/MM/dd HH:mm", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Uses UTC, the same clock that DueEntries.Loop checks due entries against.
        /// </summary>
        [Remote]
        public static FSharpAsync<string> getNow()
        {
            return DelayAsync(() => ExtraTopLevelOperators.DefaultAsyncBuilder.Return(SerializeTime(DateTime.UtcNow)));
        }

        /// <summary>
        /// Posts the action for an admin; a campaign action also needs a campaign on the instance.
        /// </summary>
        private static FSharpAsync<bool> scheduleForAdmin(string caller, string instance, string time, ScheduledAction action, string description, bool needsCampaign)
        {
            // Taken now, while the remote call is being served; run reads the session from it
            // later.
            var context = Remoting.GetContext();
            async Task<bool> run()
            {
                var uid = await FSharpAsync.StartAsTask(context.UserSession.GetLoggedInUser(), null, null);
                if (!ServerState.isAdmin(uid))
                {
                    info(caller, "User not admin");
                    return false;
                }
                // A campaign action for an instance without a campaign is refused here, rather
                // than throwing later when it comes due in DueEntries.
                if (needsCampaign && !ServerState.CampaignsByName.ContainsKey(instance))
                {
                    info(caller, string.Format("No campaign on server instance {0}", instance));
                    return false;
                }
                // The time arrives as the browser's string; whether it is accepted is TryPost's
                // answer, which is passed back unchanged.
                return ServerState.Scheduler.TryPost(instance, time, action, description);
            }
            return DelayAsync(() => FSharpAsync.AwaitTask(run()));
        }

        [Remote]
        public static FSharpAsync<bool> scheduleShutdown(string instance, string time, string reason)
        {
            // The description is what the schedule list shows, while the reason travels in the
            // action and is broadcast just before the shutdown.
            return scheduleForAdmin("Server.scheduleShutdown", instance, time, ScheduledAction.NewShutdown(reason), string.Format("Shutdown '{0}'", reason), false);
        }

        [Remote]
        public static FSharpAsync<bool> scheduleCampaign(string instance, string time)
        {
            return scheduleForAdmin("Server.scheduleCampaign", instance, time, new ScheduledAction.StartCampaign(), "Start campaign", true);
        }

        [Remote]
        public static FSharpAsync<bool> scheduleCampaignReset(string instance, string time)
        {
            return scheduleForAdmin("Server.scheduleCampaignReset", instance, time, new ScheduledAction.ResetCampaign(), "Reset campaign", true);
        }

        /// <summary>Ends the controller (a restart is left to whoever runs it); admin only.</summary>
        [Remote]
        public static FSharpAsync<Unit> requestTermination()
        {
            var context = Remoting.GetContext();
            return DelayAsync(() =>
                BindAsync(context.UserSession.GetLoggedInUser(), user =>
                {
                    if (ServerState.isAdmin(user))
                    {
                        info("Server.requestTermination", "Termination requested");
                        // A second request finds the task already completed and changes nothing.
                        Termination.TrySetResult(true);
                    }
                    else
                    {
                        info("Server.requestTermination", "User not admin");
                    }
                    return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
                }));
        }

        /// <summary>
        /// Logs the session in as the admin when the password's hash is the configured one; an
        /// empty configured hash lets nobody in.
        /// </summary>
        [Remote]
        public static FSharpAsync<bool> login(string password)
        {
            var context = Remoting.GetContext();
            return DelayAsync(() =>
            {
                var hash = ServerState.AppConfiguration.AdminPasswordHash;
                // The hashes are compared as ordinal strings, and a null password is hashed as an
                // empty one.
                if (string.IsNullOrEmpty(hash) || Program.getPasswordHash(password ?? "") != hash)
                {
                    info("Server.login", "Wrong password");
                    return ExtraTopLevelOperators.DefaultAsyncBuilder.Return(false);
                }
                // The session is logged in as ServerState.AdminUser before true is returned, so
                // this session's later admin checks pass.
                return ExtraTopLevelOperators.DefaultAsyncBuilder.Bind(context.UserSession.LoginUser(ServerState.AdminUser),
                    FuncConvert.FromFunc<Unit, FSharpAsync<bool>>(_ => ExtraTopLevelOperators.DefaultAsyncBuilder.Return(true)));
            });
        }

        /// <summary>Reserved planes of a player on the instance's campaign; empty without one.</summary>
        [Remote]
        public static FSharpAsync<FSharpMap<string, FSharpMap<string, float>>> getReservedPlanes(string instance, string playerName)
        {
            // An instance missing from CampaignsByName gives an empty map rather than an error, so
            // the client shows no rows.
            return DelayAsync(() => ExtraTopLevelOperators.DefaultAsyncBuilder.Return(
                ServerState.CampaignsByName.TryGetValue(instance, out var campaign)
                    ? campaign.Item1.GetReservedPlanes(playerName)
                    : MapModule.Empty<string, FSharpMap<string, float>>()));
        }
    }
}
