/*
 * Tests the campaign plugin loaded from CampaignPlugin.dll through CampaignServerApi and the
 * ScheduledTask chain it returns. Tests write a text state file beside the assembly that defines
 * the loaded API's type, then drive tasks synchronously with Run, moving from SomeTask to SomeTask
 * until NoTask. Counting builds async actions that count their own starts, so a test can tell when
 * an action actually ran rather than when it was only built.
 */
using System;
using System.IO;
using System.Threading;
using CampaignServerControl.Api;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using Xunit;

public class CampaignTests
{
    private static readonly CampaignServerApi Api = CampaignServerApi.load(Path.Combine(AppContext.BaseDirectory, "CampaignPlugin.dll"));

    private static readonly string StateFile = Path.Combine(Path.GetDirectoryName(Api.GetType().Assembly.Location), "campaign-state.txt");

    /// <summary>
    /// Casts to SomeTask, so passing NoTask throws InvalidCastException; Item2 is the task's async
    /// action, run with no timeout and no cancellation token (both None).
    /// </summary>
    private static ScheduledTask Run(ScheduledTask task) =>
        FSharpAsync.RunSynchronously(((ScheduledTask.SomeTask)task).Item2, FSharpOption<int>.None, FSharpOption<CancellationToken>.None);

    /// <summary>
    /// Delay wraps the body, so the counter rises each time the async is started, never when it is
    /// built; the one-element array lets the lambda change a count the test can read.
    /// </summary>
    private static FSharpAsync<ScheduledTask> Counting(int[] runs, ScheduledTask result) =>
        ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(FSharpFunc<Unit, FSharpAsync<ScheduledTask>>.FromConverter(_ =>
        {
            runs[0]++;
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Return(result);
        }));

    [Fact]
    public void StartRunsStepsUntilNoTaskAndResetClearsTheState()
    {
        File.WriteAllLines(StateFile, new[] { "day=4", "Anna;Kuban;Yak-1;2" });
        var task = Api.StartOrResume();
        var steps = 0;
        // The cap of 10 stops a chain that never reaches NoTask from hanging the test; from
        // "day=4" the plugin takes exactly two steps.
        for (; task.IsSomeTask && steps < 10; steps++)
            task = Run(task);
        Assert.True(task.IsNoTask);
        Assert.Equal(2, steps);
        Assert.Equal(new[] { "Anna;Kuban;Yak-1;2", "day=5", "phase=finished" }, File.ReadAllLines(StateFile));
        Assert.True(Run(Api.Reset()).IsNoTask);
        Assert.Empty(Api.GetReservedPlanes("Anna"));
    }

    [Fact]
    public void ReservedPlanesAreReadFromTheStateFile()
    {
        File.WriteAllLines(StateFile, new[] { "day=1", "Anna;Kuban;Yak-1;2", "Anna;Kuban;LaGG-3;0.5", "Anna;Krymskaya;Il-2;1", "Boris;Kuban;Bf 109;3" });
        var planes = Api.GetReservedPlanes("Anna");
        // Boris's line is left out and Anna's fields come back sorted by name, with Kuban holding
        // two planes and a fractional 0.5 count.
        Assert.Equal(new[] { "Krymskaya", "Kuban" }, planes.Keys);
        Assert.Equal(0.5f, planes["Kuban"]["LaGG-3"]);
        Assert.Equal(2, planes["Kuban"].Count);
    }

    [Fact]
    public void ContinueWithKeepsTimeAndDescriptionAndHandsTheResultOn()
    {
        var runs = new int[1];
        var handed = new ScheduledTask[1];
        var next = ScheduledTask.SomeTaskNow("next", Counting(runs, ScheduledTask.NoTask));
        var first = (ScheduledTask.SomeTask)ScheduledTask.SomeTaskNow("first", Counting(runs, next));
        var cont = FSharpFunc<ScheduledTask, FSharpAsync<ScheduledTask>>.FromConverter(t =>
        {
            handed[0] = t;
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Return(ScheduledTask.NoTask);
        });
        // ContinueWith keeps the time (Item1) and the description (Item3) and calls cont only when
        // run: running it starts first's action once and hands its result, next, to cont without
        // running next's action, so runs stays 1.
        var continued = (ScheduledTask.SomeTask)first.ContinueWith(cont);
        Assert.Equal((first.Item1, "first"), (continued.Item1, continued.Item3));
        Assert.Null(handed[0]);
        Assert.True(Run(continued).IsNoTask);
        Assert.Same(next, handed[0]);
        Assert.Equal(1, runs[0]);
        Assert.Same(ScheduledTask.NoTask, ScheduledTask.NoTask.ContinueWith(cont));
    }

    [Fact]
    public void SomeTaskNowRunsItsActionOnlyWhenStarted()
    {
        var runs = new int[1];
        var task = ScheduledTask.SomeTaskNow("t", Counting(runs, ScheduledTask.NoTask));
        Assert.Equal(0, runs[0]);
        Run(task);
        Run(task);
        Assert.Equal(2, runs[0]);
    }

    [Fact]
    public void LoadWithoutPluginFailsNamingThePath()
    {
        var noPlugin = typeof(CampaignServerApi).Assembly.Location;
        // The API's own assembly holds no plugin and missing.dll does not exist; both fail with
        // InvalidOperationException whose message contains the path.
        Assert.Contains(noPlugin, Assert.Throws<InvalidOperationException>(() => CampaignServerApi.load(noPlugin)).Message);
        Assert.Contains("missing.dll", Assert.Throws<InvalidOperationException>(() => CampaignServerApi.load("missing.dll")).Message);
    }
}
