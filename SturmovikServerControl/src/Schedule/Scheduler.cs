using System;
using System.Collections.Generic;
using System.Linq;
using CampaignServerControl.Api;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using SturmovikServerControl;

namespace Schedule
{
    /// <summary>What a schedule entry does on its instance when it is due.</summary>
    public abstract record ScheduledAction
    {
        public sealed record OpenSDS(string File) : ScheduledAction;
        public sealed record Broadcast(string Message) : ScheduledAction;
        public sealed record Shutdown(string Reason) : ScheduledAction;
        public sealed record StartCampaign : ScheduledAction;
        public sealed record ResetCampaign : ScheduledAction;
        /// <summary>A step of a campaign's task chain: its action yields the next task.</summary>
        public sealed record CampaignTask(FSharpAsync<ScheduledTask> Action) : ScheduledAction;

        public static ScheduledAction NewOpenSDS(string file) => new OpenSDS(file);
        public static ScheduledAction NewBroadcast(string message) => new Broadcast(message);
        public static ScheduledAction NewShutdown(string reason) => new Shutdown(reason);
        public static ScheduledAction NewCampaignTask(FSharpAsync<ScheduledTask> action) => new CampaignTask(action);
    }

    /// <summary>
    /// The schedule of every instance: entries wait here until their UTC time comes.
    /// </summary>
    public sealed class Scheduler
    {
        private sealed record Entry(string Instance, int Index, DateTime Time, ScheduledAction Action, string Description);

        private readonly FSharpList<string> instances;
        private readonly MissionSelector missionSelector;
        private readonly List<Entry> entries = new List<Entry>();
        private int nextIndex;

        public Scheduler(FSharpList<string> instances, MissionSelector missionSelector)
        {
            this.instances = instances;
            this.missionSelector = missionSelector;
        }

        /// <summary>
        /// Posts an action at a time written "[[[yyyy/]mm]/dd] hh:mm" (UTC, missing parts from
        /// today). False for an unknown instance, a time that cannot be read or is no real date,
        /// and a time already past.
        /// </summary>
        public bool TryPost(string instance, string time, ScheduledAction action, string description)
        {
            if (!instances.Contains(instance))
            {
                return false;
            }
            DateTime when;
            try
            {
                var spec = PartialDateTime.TryParse(time ?? "");
                if (spec == null)
                {
                    return false;
                }
                when = PartialDateTime.resolveDate(spec.Value);
            }
            catch (Exception e) when (e is ArgumentOutOfRangeException || e is OverflowException)
            {
                return false;
            }
            if (when < DateTime.UtcNow)
            {
                return false;
            }
            Post(instance, when, action, description);
            return true;
        }

        /// <summary>Posts an action at an exact time, due at once if that time is past.</summary>
        public void Post(string instance, DateTime time, ScheduledAction action, string description)
        {
            lock (entries)
            {
                entries.Add(new Entry(instance, nextIndex++, time, action, description));
            }
        }

        /// <summary>(instance, index, UTC time, description) of every entry, in time order.</summary>
        public FSharpList<Tuple<string, int, DateTime, string>> Actions
        {
            get
            {
                lock (entries)
                {
                    return ListModule.OfSeq(entries.OrderBy(e => e.Time).ThenBy(e => e.Index)
                        .Select(e => Tuple.Create(e.Instance, e.Index, e.Time, e.Description)));
                }
            }
        }

        public void Cancel(string instance, int index)
        {
            lock (entries)
            {
                entries.RemoveAll(e => e.Instance == instance && e.Index == index);
            }
        }

        /// <summary>Takes the entries due at now off the schedule: (instance, action, description).</summary>
        public List<Tuple<string, ScheduledAction, string>> TakeDue(DateTime now)
        {
            lock (entries)
            {
                var due = entries.Where(e => e.Time <= now).OrderBy(e => e.Time).ThenBy(e => e.Index).ToList();
                entries.RemoveAll(due.Contains);
                return due.Select(e => Tuple.Create(e.Instance, e.Action, e.Description)).ToList();
            }
        }
    }
}
