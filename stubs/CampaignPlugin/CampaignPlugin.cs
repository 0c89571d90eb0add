// Stand-in for a campaign engine plug-in, which no registry here serves. Its state is the text
// file campaign-state.txt in the folder of this assembly, with the lines
//   day=N                            the campaign day (0 when absent)
//   phase=playing or phase=finished  whether the day's mission runs
//   player;airfield;plane;count      planes reserved for a player (count in invariant culture)
// StartOrResume starts the next day (day+1, phase=playing), then a minute later finishes it
// (phase=finished); Reset deletes the file.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using CampaignServerControl.Api;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;

namespace CampaignPlugin
{
    public class Campaign : CampaignServerApi
    {
        private static string StateFile => Path.Combine(Path.GetDirectoryName(typeof(Campaign).Assembly.Location), "campaign-state.txt");

        private static string[] ReadState() => File.Exists(StateFile) ? File.ReadAllLines(StateFile) : new string[0];

        private static void SetValue(string key, string value) =>
            File.WriteAllLines(StateFile, ReadState().Where(line => !line.StartsWith(key + "=")).Append(key + "=" + value));

        private static int Day() =>
            ReadState().Where(line => line.StartsWith("day=")).Select(line => int.Parse(line.Substring(4))).FirstOrDefault();

        private static FSharpAsync<ScheduledTask> Step(Func<ScheduledTask> step) =>
            ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(FSharpFunc<Unit, FSharpAsync<ScheduledTask>>.FromConverter(_ => ExtraTopLevelOperators.DefaultAsyncBuilder.Return(step())));

        public override ScheduledTask StartOrResume() =>
            ScheduledTask.SomeTaskNow("Start the next campaign day", Step(() =>
            {
                SetValue("day", (Day() + 1).ToString(CultureInfo.InvariantCulture));
                SetValue("phase", "playing");
                return ScheduledTask.NoTask;
            })).ContinueWith(FSharpFunc<ScheduledTask, FSharpAsync<ScheduledTask>>.FromConverter(_ =>
                ExtraTopLevelOperators.DefaultAsyncBuilder.Return(ScheduledTask.NewSomeTask(DateTime.UtcNow.AddMinutes(1), Step(() =>
                {
                    SetValue("phase", "finished");
                    return ScheduledTask.NoTask;
                }), "Finish the campaign day"))));

        public override ScheduledTask Reset() =>
            ScheduledTask.SomeTaskNow("Reset the campaign", Step(() =>
            {
                File.Delete(StateFile);
                return ScheduledTask.NoTask;
            }));

        public override FSharpMap<string, FSharpMap<string, float>> GetReservedPlanes(string playerName) =>
            new FSharpMap<string, FSharpMap<string, float>>(
                ReadState().Select(line => line.Split(';')).Where(fields => fields.Length == 4 && fields[0] == playerName)
                    .GroupBy(fields => fields[1])
                    .Select(airfield => Tuple.Create(airfield.Key, new FSharpMap<string, float>(
                        airfield.Select(fields => Tuple.Create(fields[2], float.Parse(fields[3], CultureInfo.InvariantCulture)))))));
    }
}
