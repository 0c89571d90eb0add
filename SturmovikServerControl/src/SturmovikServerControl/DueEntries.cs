/*
 * Runs the scheduler's entries: Loop calls Step every five seconds with the UTC time, and Step
 * takes the due entries and carries them out one at a time. Console commands go through the
 * instance's ClientMessageQueue, so they wait behind other commands to that server. Campaign
 * actions ask the campaign for its next task, and PostTask puts it back on the scheduler as a
 * CampaignTask. A later Step picks that task up in turn, which chains the campaign forward.
 */
using System;
using System.Threading.Tasks;
using CampaignServerControl.Api;
using Microsoft.FSharp.Control;
using Schedule;
using static SturmovikServerControl.Entry;

namespace SturmovikServerControl
{
    /// <summary>
    /// Carries out the schedule's due entries on the game servers, through each instance's queue.
    /// </summary>
    public static class DueEntries
    {
        /// <summary>Takes the entries due at now off the scheduler and carries each out.</summary>
        public static async Task Step(DateTime now)
        {
            // Each entry is awaited before the next, so a slow server holds back the rest; each
            // entry's tuple is (instance, action, description).
            foreach (var entry in ServerState.Scheduler.TakeDue(now))
            {
                try
                {
                    await CarryOut(entry.Item1, entry.Item2, entry.Item3);
                }
                catch (Exception e)
                {
                    // A failure is logged and the loop goes on; this code does not run the entry
                    // again.
                    error("DueEntries", string.Format("{0}: {1} failed: {2}", entry.Item1, entry.Item3, e.Message));
                }
            }
        }

        /// <summary>Runs Step every few seconds while the controller runs.</summary>
        public static async Task Loop()
        {
            while (true)
            {
                await Step(DateTime.UtcNow);
                // The wait comes after the step, so the period is five seconds plus the step's own
                // time, and an entry can run about that long after it is due.
                await Task.Delay(5000);
            }
        }

        private static async Task CarryOut(string instance, ScheduledAction action, string description)
        {
            switch (action)
            {
                case ScheduledAction.OpenSDS mission:
                    await Send(instance, description, client => client.OpenSds(mission.File));
                    break;
                case ScheduledAction.Broadcast broadcast:
                    await Send(instance, description, client => client.MessageAll(broadcast.Message));
                    break;
                case ScheduledAction.Shutdown shutdown:
                    // The reason is broadcast before the shutdown command, so players see it
                    // first.
                    await Send(instance, description, client => client.MessageAll(shutdown.Reason));
                    await Send(instance, description, client => client.Shutdown());
                    break;
                case ScheduledAction.StartCampaign:
                    // An instance without a campaign makes this lookup throw, which Step catches
                    // and logs.
                    PostTask(instance, ServerState.CampaignsByName[instance].Item1.StartOrResume());
                    break;
                case ScheduledAction.ResetCampaign:
                    PostTask(instance, ServerState.CampaignsByName[instance].Item1.Reset());
                    break;
                case ScheduledAction.CampaignTask task:
                    // The campaign task's async runs to its end here, and its result decides the
                    // next link in the chain.
                    PostTask(instance, await FSharpAsync.StartAsTask(task.Action, null, null));
                    break;
            }
        }

        private static async Task Send(string instance, string description, Func<RConClient.Client, FSharpAsync<int>> command)
        {
            var queue = ServerState.MessageQueues[instance];
            // The Lazy builds the command only when the queue reaches it, using the queue's own
            // client; a null status (None) means the server gave no answer.
            var status = await FSharpAsync.StartAsTask(queue.Run(new Lazy<FSharpAsync<int>>(() => command(queue.Client))), null, null);
            if (status == null)
            {
                error("DueEntries", string.Format("{0}: {1}: no answer", instance, description));
            }
            else
            {
                info("DueEntries", string.Format("{0}: {1}: status {2}", instance, description, status.Value));
            }
        }

        /// <summary>Posts a campaign's next task at its trigger time, so it shows in the list; NoTask ends the chain.</summary>
        private static void PostTask(string instance, ScheduledTask task)
        {
            if (task is ScheduledTask.SomeTask next)
            {
                // Unlike TryPost in the remote schedule methods, Post takes the DateTime as it is.
                ServerState.Scheduler.Post(instance, next.Item1, ScheduledAction.NewCampaignTask(next.Item2), next.Item3);
                info("DueEntries", string.Format("{0}: campaign task '{1}' at {2}", instance, next.Item3, Server.SerializeTime(next.Item1)));
            }
            else
            {
                info("DueEntries", string.Format("{0}: campaign task chain ended", instance));
            }
        }
    }
}
