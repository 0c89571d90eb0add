using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using DServer;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Schedule;
using SturmovikServerControl;
using Xunit;

/// <summary>One controller per process, run from a temp directory; Primary and Campaign share one stand-in.</summary>
static class Fx
{
    /// <summary>
    /// Player ids written to players.txt for Anna and Boris; tests compare connected player ids and
    /// ban records against them.
    /// </summary>
    internal const string A = "6d1f8a4e-0000-4000-8000-00000000000a", B = "6d1f8a4e-0000-4000-8000-00000000000b";
    /// <summary>
    /// StateFile lies in the test output directory next to CampaignPlugin.dll, where the campaign
    /// tests expect the plugin's state.
    /// </summary>
    internal static readonly string Url, Players, StateFile = Path.Combine(AppContext.BaseDirectory, "campaign-state.txt");
    internal static GameServer Game;

    static Fx()
    {
        // Every relative path used afterwards, such as players.txt and config.yaml, resolves
        // inside this fresh temporary directory.
        Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory("controller-tests").FullName);
        Players = Path.GetFullPath("players.txt");
        File.WriteAllLines(Players, new[] { $"Anna;{A};profile-a", $"Boris;{B};profile-b" });
        Game = new GameServer(0, "rcon", "pw", Players);
        Game.Start();
        // The port was free when FreePort checked it; the web host binds it later in startHost.
        Url = $"http://127.0.0.1:{FreePort()}/";
        // Builds one instance entry indented to sit under Instances. The extra text follows a
        // six-space indent, so a second key inside extra must repeat that indent after its
        // newline, as the Campaign entry does.
        string Instance(string name, int port, string extra) =>
            $"    - Name: {name}\n      ServerHostname: 127.0.0.1\n      ServerPort: {port}\n      Login: rcon\n      Password: pw\n      {extra}\n";
        File.WriteAllText("config.yaml", $"Server:\n  ControllerUrls:\n    - {Url}\n  AdminPasswordHash: {Program.getPasswordHash("secret1")}\n  Instances:\n"
            + Instance("Primary", Game.Port, "OffLoadServerInput: ReqKill")
            + Instance("Campaign", Game.Port, $"CampaignPluginAssembly: '{Path.Combine(AppContext.BaseDirectory, "CampaignPlugin.dll")}'\n      OffLoadServerInput: ReqOther")
            + Instance("Offline", FreePort(), "OffLoadServerInput: ReqOther"));
        // The static constructor runs once per process, so the host starts once; a second start on
        // Url is what SecondHostOnTheControllerUrlGivesTheNetshAdvice expects to fail.
        Entry.startHost(Entry.pages(), Url);
    }

    static int FreePort()
    {
        // Port 0 makes the OS assign a free loopback port. The finally block stops the listener
        // after the port is read, so the port is released for the caller.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        try { return ((IPEndPoint)listener.LocalEndpoint).Port; } finally { listener.Stop(); }
    }

    /// <summary>A fresh stand-in (no mission, no bans), an empty schedule, no users, no campaign state.</summary>
    internal static void Reset()
    {
        // Every entry is due by DateTime.MaxValue, so this takes them all and leaves the schedule
        // empty.
        ServerState.Scheduler.TakeDue(DateTime.MaxValue);
        File.Delete(UserStore.FileName);
        File.Delete(StateFile);
        // Search results live in a shared WebSharper Var; clearing it stops rows from an earlier
        // test showing on /search.
        WebSharper.UI.Next.Var.Set(Search.SearchView.ResultRows, FSharpList<Tuple<string, string, string>>.Empty);
        Game.Stop();
        // Reuses the old port because config.yaml and the message queues still point there.
        Game = new GameServer(Game.Port, "rcon", "pw", Players);
        Game.Start();
        Until(() => Ask("Primary", c => c.ServerStatus()) == 7 && Ask("Campaign", c => c.ServerStatus()) == 7);
    }

    internal static T Ask<T>(string instance, Func<RConClient.Client, FSharpAsync<T>> command)
    {
        var queue = ServerState.MessageQueues[instance];
        // The Lazy defers building the command until the queue runs it with its own client. The
        // queue answers with an F# option, where None is null, so no answer gives default(T), for
        // example 0 for int.
        var answer = Run(queue.Run(new Lazy<FSharpAsync<T>>(() => command(queue.Client))));
        return answer == null ? default : answer.Value;
    }

    /// <summary>
    /// The nulls are F# None for the optional timeout and cancellation token.
    /// </summary>
    internal static T Run<T>(FSharpAsync<T> work) => FSharpAsync.RunSynchronously(work, null, null);

    internal static void OpenMission() => Assert.Equal(1, Ask("Primary", c => c.OpenSds(@"sds\test.sds")));

    /// <summary>
    /// A missing answer or missing player list both give an empty array, so "everyone banned" and
    /// "no reply" look alike here.
    /// </summary>
    internal static string[] Ids() => (Ask("Primary", c => c.GetPlayerList())?.Value ?? new RConClient.PlayerData[0]).Select(p => p.PlayerId).ToArray();

    /// <summary>
    /// The user store is tab-separated; only "ban" lines are kept, mapping player id to expiry in
    /// UTC. Two ban lines for one id would make ToDictionary throw.
    /// </summary>
    internal static Dictionary<string, DateTime> Bans() => File.ReadAllLines(UserStore.FileName).Select(l => l.Split('\t')).Where(f => f[0] == "ban")
        .ToDictionary(f => f[1], f => DateTime.Parse(f[2], CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal));

    /// <summary>
    /// Formats in the minute-precision form the schedule page accepts, dropping seconds: at
    /// 10:02:40 UTC, At(5) gives the date followed by "10:07".
    /// </summary>
    internal static string At(double minutes) => DateTime.UtcNow.AddMinutes(minutes).ToString("yyyy/MM/dd HH:mm", CultureInfo.InvariantCulture);

    /// <summary>
    /// Calls get once before the first check and then every 50 ms. When ms runs out, Assert.Fail
    /// throws with the last value, so a timeout shows what was last seen.
    /// </summary>
    internal static T Until<T>(Func<T> get, Func<T, bool> ok, int ms = 5000)
    {
        var until = DateTime.UtcNow.AddMilliseconds(ms);
        for (var value = get(); ; Thread.Sleep(50), value = get())
        {
            if (ok(value)) return value;
            if (DateTime.UtcNow > until) Assert.Fail("Timed out; last: " + value);
        }
    }

    internal static void Until(Func<bool> ok) => Until(ok, done => done);

    /// <summary>
    /// Each browser has its own cookie container, so each holds its own session and a login in one
    /// does not carry over to another.
    /// </summary>
    internal static HttpClient Browser() => new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() });

    /// <summary>
    /// Decodes HTML entities so assertions can match plain text such as quotes and backslashes; the
    /// call blocks on Result.
    /// </summary>
    internal static string Get(HttpClient browser, string path) => WebUtility.HtmlDecode(browser.GetStringAsync(Url + path.TrimStart('/')).Result);

    internal static string PageUntil(HttpClient browser, string path, Func<string, bool> ok) => Until(() => Get(browser, path), ok);

    internal static string PageUntil(HttpClient browser, string path, string text) => PageUntil(browser, path, html => html.Contains(text));

    /// <summary>Posts the form with inputs (id, value, ...), a radio by index and the first button with the caption after a text.</summary>
    internal static void Post(HttpClient browser, string path, string caption, string after = null, int radio = -1, params string[] inputs)
    {
        var html = Get(browser, path);
        var form = new Dictionary<string, string>();
        // Inputs come in (id, value) pairs. Each id is mapped to the generated ws name of the
        // input or select that carries it; an id missing from the page gives an empty name.
        for (var i = 0; i < inputs.Length; i += 2)
            form[Regex.Match(html, $"<(?:input|select) name=\"(ws\\d+)\"[^>]*id=\"{inputs[i]}\"").Groups[1].Value] = inputs[i + 1];
        if (radio >= 0)
        {
            // The radio index counts radio inputs from the top of the page; choosing one means
            // posting its group name with its value.
            var choice = Regex.Matches(html, "<input type=\"radio\" name=\"(wsvar\\d+)\" value=\"(ws\\d+)\"")[radio];
            form[choice.Groups[1].Value] = choice.Groups[2].Value;
        }
        // The button search starts at the first occurrence of after, so Post(browser, "/", "Ban",
        // "<li>Boris") picks Boris's Ban button and not Anna's. A missing after text starts the
        // search at 0, but the assertion below still fails because the page lacks that text.
        var button = new Regex($"<button name=\"(ws\\d+)\" value=\"{Regex.Escape(caption)}\"").Match(html, after == null ? 0 : Math.Max(0, html.IndexOf(after, StringComparison.Ordinal)));
        Assert.True(button.Success && (after == null || html.Contains(after)), $"No {caption} after {after} in {html}");
        form[button.Groups[1].Value] = caption;
        // The posted body holds only the chosen inputs, the radio and the button; any other field
        // keeps whatever the page already holds.
        browser.PostAsync(Url + path.TrimStart('/'), new FormUrlEncodedContent(form)).Result.EnsureSuccessStatusCode();
    }

    internal static HttpClient Admin()
    {
        var browser = Browser();
        // Waits for "Logged in" so the returned client already carries the logged-in session
        // cookie.
        Post(browser, "/login", "Log in", null, -1, "idPassword", "secret1");
        PageUntil(browser, "/login", "Logged in");
        return browser;
    }

    /// <summary>
    /// Matches from the instance's heading up to just before the next h3. The lookahead is checked
    /// at every character and Singleline lets . cross lines, so the last section runs to the end of
    /// the page.
    /// </summary>
    internal static string Section(string html, string instance) => Regex.Match(html, $"<h3>{instance}</h3>(.(?!<h3>))*", RegexOptions.Singleline).Value;
}

/// <summary>Console.Out captured while it lives.</summary>
sealed class Capture : IDisposable
{
    /// <summary>
    /// old is the writer to restore; sync is the synchronized wrapper that server threads write
    /// through.
    /// </summary>
    private readonly TextWriter old = Console.Out, sync;
    private readonly StringWriter text = new StringWriter();

    /// <summary>
    /// Server threads may write while a test reads, so output goes through TextWriter.Synchronized
    /// and not straight into the StringWriter.
    /// </summary>
    public Capture() => Console.SetOut(sync = TextWriter.Synchronized(text));

    /// <summary>
    /// The synchronized writer locks on itself, so locking sync keeps a read from overlapping a
    /// write.
    /// </summary>
    public string Text { get { lock (sync) return text.ToString(); } }

    /// <summary>
    /// Restores the previous writer; Text stays readable after disposal.
    /// </summary>
    public void Dispose() => Console.SetOut(old);
}

/// <summary>
/// xUnit makes a new instance per test, so every test starts from Reset, and Dispose drains the
/// schedule so no entry can fire into the next test.
/// </summary>
public class ControllerJobTests : IDisposable
{
    public ControllerJobTests() => Fx.Reset();

    public void Dispose() => ServerState.Scheduler.TakeDue(DateTime.MaxValue);

    [Fact]
    public void LoginTakesOnlyTheConfiguredPassword()
    {
        var browser = Fx.Browser();
        Fx.Post(browser, "/login", "Log in", null, -1, "idPassword", "wrong1");
        Fx.PageUntil(browser, "/login", "Wrong password");
        Fx.Post(browser, "/login", "Log in", null, -1, "idPassword", "secret1");
        Fx.PageUntil(browser, "/login", "Logged in");
        var hash = ServerState.AppConfiguration.AdminPasswordHash;
        // With an empty stored hash even the right password is refused; the finally block restores
        // the hash so later logins still work.
        ServerState.AppConfiguration.AdminPasswordHash = "";
        try
        {
            var other = Fx.Browser();
            Fx.Post(other, "/login", "Log in", null, -1, "idPassword", "secret1");
            Fx.PageUntil(other, "/login", "Wrong password");
        }
        finally { ServerState.AppConfiguration.AdminPasswordHash = hash; }
    }

    [Fact]
    public void ScheduleAddsListsCancelsRefreshesAndRestarts()
    {
        var browser = Fx.Admin();
        const string page = "/schedule", failed = "Failed to schedule mission";
        Fx.Post(browser, page, "Get server time");
        // Get server time fills idTime with the current time, which must fall within the last two
        // minutes.
        var shown = Fx.Until(() => Regex.Match(Fx.Get(browser, page), "id=\"idTime\"[^>]*value=\"([^\"]*)\"").Groups[1].Value, v => v != "");
        Assert.InRange(DateTime.ParseExact(shown, "yyyy/MM/dd HH:mm", CultureInfo.InvariantCulture), DateTime.UtcNow.AddMinutes(-2), DateTime.UtcNow);
        // Radio 0 schedules a mission. An empty time fails, but the next Add, sent with only a
        // time, still schedules sds\test.sds, so the mission field keeps its value between posts.
        Fx.Post(browser, page, "Add", null, 0, "idTime", "", "idMission", @"sds\test.sds");
        Fx.PageUntil(browser, page, failed);
        var time = Fx.At(5);
        Fx.Post(browser, page, "Add", null, 0, "idTime", time);
        Fx.PageUntil(browser, page, html => html.Contains($"{time}</td><td>Primary: Open SDS 'sds\\test.sds'") && !html.Contains(failed));
        Fx.Post(browser, page, "Add", null, 0, "idTime", "25:99");
        Fx.PageUntil(browser, page, failed);
        Fx.Post(browser, page, "Add", null, 2, "idTime", Fx.At(6), "idBroadcast", "Hello");
        Fx.PageUntil(browser, page, "Primary: Broadcast");
        Fx.Post(browser, page, "Add", null, 1, "idTime", Fx.At(7), "idReason", "Bye");
        Fx.PageUntil(browser, page, "Primary: Shutdown 'Bye'");
        // Radio 3 is campaign start: refused for the default instance and accepted once idInstance
        // picks the second entry, Campaign. The time field keeps At(8) for that second post.
        Fx.Post(browser, page, "Add", null, 3, "idTime", Fx.At(8));
        Fx.PageUntil(browser, page, "Failed to schedule campaign engine start");
        Fx.Post(browser, page, "Add", null, 3, "idInstance", "1");
        Fx.PageUntil(browser, page, "Campaign: Start campaign");
        Fx.Post(browser, page, "Cancel", "Primary: Broadcast");
        Fx.PageUntil(browser, page, html => !html.Contains("Primary: Broadcast"));
        // What remains is in time order: the mission at 5 minutes, the shutdown at 7 and the
        // campaign start at 8.
        Assert.Equal(new[] { @"Open SDS 'sds\test.sds'", "Shutdown 'Bye'", "Start campaign" }, ServerState.Scheduler.Actions.Select(a => a.Item4));
        // Posted straight to the scheduler, not through the page; Refresh reloads the list so the
        // page shows it.
        ServerState.Scheduler.Post("Offline", DateTime.UtcNow.AddMinutes(9), ScheduledAction.NewBroadcast("x"), "Posted meanwhile");
        Fx.Post(browser, page, "Refresh");
        Fx.PageUntil(browser, page, "Offline: Posted meanwhile");
        Fx.Post(browser, page, "Restart");
        Fx.Until(() => Server.Termination.Task.IsCompleted);
    }

    [Fact]
    public void StatusShowsInstancesAndPlayersAndBansAndOffloads()
    {
        File.WriteAllLines(Fx.StateFile, new[] { "day=1", "Anna;Kuban;Yak-1;2" });
        // Works without logging in: Primary has no mission yet and Offline shows Unreachable.
        var html = Fx.PageUntil(Fx.Browser(), "/", h => Fx.Section(h, "Primary").Contains("Not running a mission") && Fx.Section(h, "Offline").Contains("Unreachable"));
        Assert.Matches(@"SPS: \d+\.\d<", Fx.Section(html, "Primary"));
        // An unreachable instance reports SPS as -1, shown with one decimal like real values.
        Assert.Contains("SPS: -1.0<", Fx.Section(html, "Offline"));
        Fx.OpenMission();
        var browser = Fx.Admin();
        // After login, the Campaign section lists Anna's reserved planes from the state file
        // written above.
        Fx.PageUntil(browser, "/", h => Fx.Section(h, "Primary") is var primary && primary.Contains("Running a mission") && primary.Contains("<li>Anna")
            && primary.Contains("<li>Boris") && Fx.Section(h, "Campaign").Contains("<td>Kuban</td><td>Yak-1: 2</td>"));
        Fx.Post(browser, "/", "Ban", "<li>Boris");
        Fx.Until(() => Fx.Ids().SequenceEqual(new[] { Fx.A }));
        // Capture starts only here, so the check below sees only what the Offload caused: the
        // ReqKill input configured for Primary.
        using var console = new Capture();
        Fx.Post(browser, "/", "Offload", "<h3>Primary</h3>");
        Fx.Until(() => console.Text.Contains("DServer: serverinput ReqKill"));
    }

    [Fact]
    public void SearchFindsByPatternOrGuidAndBansAndClears()
    {
        Fx.OpenMission();
        // Fetching the player list first lets search find the connected players.
        Fx.Run(Server.getPlayerList("Primary"));
        var browser = Fx.Admin();
        Fx.Post(browser, "/search", "Search", null, -1, "idPattern", "aNN", "idGuid", "");
        Fx.PageUntil(browser, "/search", $"<td>Anna</td><td>{Fx.A}</td>");
        // The pattern matches Anna in any case, but a given guid narrows the result to that
        // player, so only Boris shows.
        Fx.Post(browser, "/search", "Search", null, -1, "idPattern", "aNN", "idGuid", Fx.B);
        Assert.DoesNotContain("<td>Anna</td>", Fx.PageUntil(browser, "/search", $"<td>Boris</td><td>{Fx.B}</td>"));
        Fx.Post(browser, "/search", "Ban day", "<td>Boris</td>");
        Fx.Until(() => Fx.Ids().SequenceEqual(new[] { Fx.A }));
        Fx.Post(browser, "/search", "Search", null, -1, "idPattern", "anna", "idGuid", "");
        Fx.PageUntil(browser, "/search", "<td>Anna</td>");
        Fx.Post(browser, "/search", "Ban month", "<td>Anna</td>");
        Fx.Until(() => Fx.Ids().Length == 0);
        var bans = Fx.Bans();
        // A day ban expires 24 hours after it was set and a month ban 744 hours (31 days) after;
        // the expiry was set a moment ago, so the gap is just under the whole value.
        Assert.InRange((bans[Fx.B] - DateTime.UtcNow).TotalHours, 23.9, 24);
        Assert.InRange((bans[Fx.A] - DateTime.UtcNow).TotalHours, 743.9, 744);
        // Clear removes only Anna's ban, so she reconnects while Boris's record stays.
        Fx.Post(browser, "/search", "Clear", "<td>Anna</td>");
        Fx.Until(() => Fx.Ids().SequenceEqual(new[] { Fx.A }));
        Assert.Equal(new[] { Fx.B }, Fx.Bans().Keys);
    }

    static async Task Due(string instance, ScheduledAction action, string description = "entry")
    {
        var time = Fx.At(5);
        // Posts five minutes ahead, then steps the due entries at that same minute, so the entry
        // is due without waiting.
        Assert.True(ServerState.Scheduler.TryPost(instance, time, action, description));
        await DueEntries.Step(DateTime.ParseExact(time, "yyyy/MM/dd HH:mm", CultureInfo.InvariantCulture));
    }

    [Fact]
    public async Task DueMissionIsOpened()
    {
        Assert.Equal(7, Fx.Ask("Primary", c => c.ServerStatus()));
        await Due("Primary", ScheduledAction.NewOpenSDS(@"sds\test.sds"));
        Assert.Equal(1, Fx.Ask("Primary", c => c.ServerStatus()));
    }

    [Fact]
    public async Task DueBroadcastIsSentToEveryone()
    {
        using var console = new Capture();
        await Due("Primary", ScheduledAction.NewBroadcast("Hello pilots"));
        Assert.Contains("DServer: chatmsg 0 -1 Hello pilots", console.Text);
    }

    [Fact]
    public async Task DueShutdownTellsTheReasonThenStopsTheServer()
    {
        using var console = new Capture();
        await Due("Primary", ScheduledAction.NewShutdown("Maintenance"));
        Fx.Until(() => Fx.Game.Stopped.IsCompleted);
        var reason = console.Text.IndexOf("DServer: chatmsg 0 -1 Maintenance", StringComparison.Ordinal);
        // The reason must appear (index 0 or more) and come no later than the shutdown command.
        Assert.InRange(reason, 0, console.Text.IndexOf("DServer: shutdown", StringComparison.Ordinal));
        Fx.Game.Start();
    }

    [Fact]
    public async Task DueCampaignStartPostsThePluginStepsUntilTheChainEnds()
    {
        File.WriteAllLines(Fx.StateFile, new[] { "day=4" });
        await Due("Campaign", new ScheduledAction.StartCampaign());
        var steps = new List<string>();
        // Each plugin step is posted as a new schedule entry; the loop runs the head entry at its
        // own time (Item3) until none is left, capped at 5.
        for (var actions = ServerState.Scheduler.Actions; !actions.IsEmpty && steps.Count < 5; actions = ServerState.Scheduler.Actions)
        {
            steps.Add(actions.Head.Item1 + ": " + actions.Head.Item4);
            await DueEntries.Step(actions.Head.Item3);
        }
        Assert.Equal(new[] { "Campaign: Start the next campaign day", "Campaign: Finish the campaign day" }, steps);
        Assert.Equal(new[] { "day=5", "phase=finished" }, File.ReadAllLines(Fx.StateFile));
    }

    [Fact]
    public async Task DueCampaignResetClearsTheState()
    {
        File.WriteAllLines(Fx.StateFile, new[] { "day=3" });
        await Due("Campaign", new ScheduledAction.ResetCampaign());
        // Reset runs as one further entry; only running it deletes the state file.
        var reset = Assert.Single(ServerState.Scheduler.Actions);
        Assert.Equal("Reset the campaign", reset.Item4);
        await DueEntries.Step(reset.Item3);
        Assert.False(File.Exists(Fx.StateFile));
        Assert.Empty(ServerState.Scheduler.Actions);
    }

    [Fact]
    public void SessionNotLoggedInCannotScheduleOrBan()
    {
        Fx.OpenMission();
        Fx.Run(Server.getPlayerList("Primary"));
        var browser = Fx.Browser();
        Fx.Post(browser, "/schedule", "Add", null, 0, "idTime", Fx.At(5), "idMission", @"sds\test.sds");
        // Without login Add fails and nothing is scheduled.
        Assert.DoesNotContain("Open SDS", Fx.PageUntil(browser, "/schedule", "Failed to schedule mission"));
        Assert.Empty(ServerState.Scheduler.Actions);
        Fx.Post(browser, "/search", "Search", null, -1, "idPattern", "anna", "idGuid", "");
        Fx.PageUntil(browser, "/search", "<td>Anna</td>");
        // Search works without login, but Ban day does nothing: both players stay connected and no
        // ban is stored.
        Fx.Post(browser, "/search", "Ban day", "<td>Anna</td>");
        Assert.Equal(new[] { Fx.A, Fx.B }, Fx.Ids());
        Assert.Empty(Fx.Bans());
    }

    [Fact]
    public void ClearDropsExpiredBansWithoutResendingThem()
    {
        Fx.OpenMission();
        var now = DateTime.UtcNow;
        File.WriteAllLines(UserStore.FileName, new[] { $"seen\t{Fx.A}\tAnna\t{now:o}", $"ban\t{Fx.B}\t{now.AddHours(-1):o}\told" });
        Assert.Equal(1, Fx.Ask("Primary", c => c.BanUser(Fx.B)));
        var browser = Fx.Admin();
        Fx.Post(browser, "/search", "Search", null, -1, "idPattern", "anna", "idGuid", "");
        Fx.PageUntil(browser, "/search", "<td>Anna</td>");
        using var console = new Capture();
        Fx.Post(browser, "/search", "Clear", "<td>Anna</td>");
        // Clear sends unbanall (two are counted) and resends no bans; Boris's expired ban is
        // dropped, so both players come back.
        Fx.Until(() => Regex.Matches(console.Text, "DServer: unbanall").Count == 2 && Fx.Ids().Length == 2);
        Assert.DoesNotContain("banuser", console.Text);
        Assert.Empty(Fx.Bans());
    }
}

public class ControllerRuleTests
{
    /// <summary>
    /// Reading Fx.Url runs Fx's static constructor, so the host and config exist; these tests need
    /// no Reset.
    /// </summary>
    public ControllerRuleTests() => Assert.NotNull(Fx.Url);

    [Fact]
    public void StatusAndSpsOfAnUnknownOrUnreachableInstance()
    {
        // An unknown name and an unreachable instance give different statuses, but both give -1
        // SPS.
        Assert.Equal("Server instance not found", Fx.Run(Server.getStatus("Nowhere")));
        Assert.Equal(-1f, Fx.Run(Server.getSps("Nowhere")));
        Assert.Equal("Unreachable", Fx.Run(Server.getStatus("Offline")));
        Assert.Equal(-1f, Fx.Run(Server.getSps("Offline")));
    }

    [Theory]
    [InlineData("10:05", null, null, null)]
    [InlineData("7 10:05", null, null, 7)]
    [InlineData("3/7 10:05", null, 3, 7)]
    [InlineData("2031/3/7 10:05", 2031, 3, 7)]
    public void EachTimeFormTakesTheMissingPartsFromToday(string text, int? year, int? month, int? day)
    {
        var before = DateTime.UtcNow;
        var resolved = PartialDateTime.resolveDate(PartialDateTime.TryParse(text).Value);
        DateTime Expected(DateTime now) => new DateTime(year ?? now.Year, month ?? now.Month, day ?? now.Day, 10, 5, 0, DateTimeKind.Utc);
        // Missing parts come from today's UTC date. Both candidates are accepted in case the date
        // changes between reading before and resolving: "7 10:05" gives day 7 of this month at
        // 10:05 UTC.
        Assert.Contains(resolved, new[] { Expected(before), Expected(DateTime.UtcNow) });
    }

    [Theory]
    [InlineData("")]
    [InlineData("10")]
    [InlineData("10:3x")]
    [InlineData("1/2/3/4 10:00")]
    [InlineData("12 13 10:00")]
    public void OtherTextIsNoTime(string text) => Assert.Null(PartialDateTime.TryParse(text));

    /// <summary>
    /// Instances A and B here are the scheduler's own names, not Fx.A and Fx.B.
    /// </summary>
    [Fact]
    public void SchedulerKeepsTimeOrderCancelsOneEntryAndRefusesWhatCannotRun()
    {
        var scheduler = new Scheduler(ListModule.OfSeq(new[] { "A", "B" }), new MissionSelector());
        var action = ScheduledAction.NewBroadcast("x");
        Assert.True(scheduler.TryPost("A", Fx.At(10), action, "a10"));
        Assert.True(scheduler.TryPost("B", Fx.At(5), action, "b5"));
        Assert.True(scheduler.TryPost("A", Fx.At(7), action, "a7"));
        // Entries come out sorted by time, not by the order they were posted.
        Assert.Equal(new[] { "b5", "a7", "a10" }, scheduler.Actions.Select(a => a.Item4));
        var index = scheduler.Actions.Single(a => a.Item4 == "a7").Item2;
        // Cancel needs both the instance and the index: cancelling under B leaves a7, cancelling
        // under A removes it.
        scheduler.Cancel("B", index);
        scheduler.Cancel("A", index);
        Assert.Equal(new[] { "b5", "a10" }, scheduler.Actions.Select(a => a.Item4));
        // Refused: an instance the scheduler lacks, a date that does not exist and a time already
        // past; none of these is added.
        Assert.False(scheduler.TryPost("C", Fx.At(5), action, "unknown instance"));
        Assert.False(scheduler.TryPost("A", "2030/02/30 10:00", action, "no such day"));
        Assert.False(scheduler.TryPost("A", Fx.At(-10), action, "past"));
        Assert.Equal(2, scheduler.Actions.Length);
    }

    [Fact]
    public void SecondHostOnTheControllerUrlGivesTheNetshAdvice()
    {
        var failure = Assert.Throws<Entry.WarpStartFailureException>(() => Entry.startHost(Entry.pages(), Fx.Url));
        // The failure carries the same netsh advice text that mkNetShAdvice builds for this URL.
        Assert.Equal(Entry.mkNetShAdvice(Fx.Url), failure.Data0);
    }
}
