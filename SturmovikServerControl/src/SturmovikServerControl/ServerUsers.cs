/*
 * UserStore keeps players seen and bans in a text file and holds nothing in memory. Every
 * operation loads the whole file, changes the lists and writes them all back inside one lock, so
 * calls in this process never interleave. The remote methods search players, and ban or unban for
 * an admin. The servers are only sent banuser and unbanall, so an unban clears every instance's
 * bans and then sends banuser again for each ban still stored. onEveryInstance sends commands to
 * each instance in turn through its queue.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.FSharp.Collections;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using RConClient;
using WebSharper;
using WebSharper.Web;
using static SturmovikServerControl.Entry;

namespace SturmovikServerControl
{
    /// <summary>
    /// Players seen on the servers and bans, kept in users.txt beside config.yaml, one
    /// tab-separated line each: "seen GUID name lastSeen" or "ban GUID until reason" (UTC, ISO 8601).
    /// </summary>
    internal static class UserStore
    {
        /// <summary>
        /// A relative name, resolved against the process's working directory.
        /// </summary>
        internal const string FileName = "users.txt";

        internal sealed record Seen(string Guid, string Name, DateTime LastSeen);
        internal sealed record Ban(string Guid, DateTime Until, string Reason);

        /// <summary>
        /// One lock covers every read-modify-write, so concurrent calls cannot lose each other's
        /// lines; it guards this process only.
        /// </summary>
        private static readonly object Gate = new object();

        private static (List<Seen>, List<Ban>) Load()
        {
            var seen = new List<Seen>();
            var bans = new List<Ban>();
            // A missing file gives two empty lists, and every line whose first field is not "seen"
            // is read as a ban.
            foreach (var fields in File.Exists(FileName) ? File.ReadAllLines(FileName).Select(line => line.Split('\t')) : new string[0][])
            {
                // The time is field 3 in a seen line and field 2 in a ban line. AssumeUniversal
                // reads a time without an offset as UTC, and AdjustToUniversal returns it with UTC
                // kind, matching the UtcNow values it is compared with.
                var time = DateTime.Parse(fields[fields[0] == "seen" ? 3 : 2], CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
                if (fields[0] == "seen")
                {
                    seen.Add(new Seen(fields[1], fields[2], time));
                }
                else
                {
                    bans.Add(new Ban(fields[1], time, fields[3]));
                }
            }
            return (seen, bans);
        }

        private static void Save(List<Seen> seen, List<Ban> bans)
        {
            // The round-trip format "o" keeps the UTC marker, so Load reads back the same instant;
            // seen lines are written before ban lines.
            File.WriteAllLines(FileName,
                seen.Select(s => string.Join("\t", "seen", s.Guid, s.Name, s.LastSeen.ToString("o")))
                    .Concat(bans.Select(b => string.Join("\t", "ban", b.Guid, b.Until.ToString("o"), b.Reason))));
        }

        /// <summary>Records each (name, GUID) as seen now.</summary>
        internal static void RecordSeen(IEnumerable<Tuple<string, string>> players)
        {
            lock (Gate)
            {
                var (seen, bans) = Load();
                foreach (var player in players)
                {
                    // Keeps one seen line per GUID: the same GUID under a new name replaces the
                    // old line, so the last name wins.
                    seen.RemoveAll(s => s.Guid == player.Item2);
                    seen.Add(new Seen(player.Item2, player.Item1, DateTime.UtcNow));
                }
                Save(seen, bans);
            }
        }

        /// <summary>The player with exactly this GUID when one is given, else names containing the pattern, ignoring case.</summary>
        internal static List<Seen> Search(string guid, string pattern)
        {
            lock (Gate)
            {
                var (seen, _) = Load();
                // A non-blank GUID, once trimmed, is matched exactly and the pattern is ignored.
                // Otherwise a null pattern counts as empty, which every name contains, so all
                // players are returned. For example, the pattern "ace" matches "Spacer" and "ACE".
                return string.IsNullOrWhiteSpace(guid)
                    ? seen.Where(s => s.Name.Contains(pattern ?? "", StringComparison.OrdinalIgnoreCase)).ToList()
                    : seen.Where(s => s.Guid == guid.Trim()).ToList();
            }
        }

        internal static void AddBan(string guid, DateTime until, string reason)
        {
            lock (Gate)
            {
                var (seen, bans) = Load();
                // There is no merge: banning a GUID twice stores two lines.
                bans.Add(new Ban(guid, until, reason));
                Save(seen, bans);
            }
        }

        /// <summary>Removes the GUID's bans and the expired ones; gives the bans still in force.</summary>
        internal static List<Ban> RemoveBan(string guid)
        {
            lock (Gate)
            {
                var (seen, bans) = Load();
                // Prunes every expired ban, whoever it belongs to; the returned list holds the
                // remaining bans of all other players.
                bans.RemoveAll(b => b.Guid == guid || b.Until <= DateTime.UtcNow);
                Save(seen, bans);
                return bans;
            }
        }
    }

    public static partial class Server
    {
        [Remote]
        public static FSharpAsync<FSharpList<Tuple<string, string, string>>> searchUser(string guid, string pattern)
        {
            // Each result is (last seen as SerializeTime text, name, GUID).
            return DelayAsync(() => ExtraTopLevelOperators.DefaultAsyncBuilder.Return(ListModule.OfSeq(
                UserStore.Search(guid, pattern).Select(s => Tuple.Create(SerializeTime(s.LastSeen), s.Name, s.Guid)))));
        }

        /// <summary>Records the ban and bans the player on every instance; admin only.</summary>
        [Remote]
        public static FSharpAsync<Unit> banUser(string guid, int hours, string reason)
        {
            var context = Remoting.GetContext();
            return DelayAsync(() =>
                BindAsync(context.UserSession.GetLoggedInUser(), user =>
                {
                    if (!ServerState.isAdmin(user))
                    {
                        info("Server.banUser", "User not admin");
                        return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
                    }
                    // The ban is stored before any server is told. Hours of 0 or less give an end
                    // time already past, which the next RemoveBan prunes.
                    UserStore.AddBan(guid, DateTime.UtcNow.AddHours(hours), reason);
                    return onEveryInstance("Server.banUser", client => client.BanUser(guid));
                }));
        }

        /// <summary>
        /// Clears the player's ban: unbanall on every instance, then banuser again for each ban
        /// still in force; admin only.
        /// </summary>
        [Remote]
        public static FSharpAsync<Unit> unBanUser(string guid)
        {
            var context = Remoting.GetContext();
            return DelayAsync(() =>
                BindAsync(context.UserSession.GetLoggedInUser(), user =>
                {
                    if (!ServerState.isAdmin(user))
                    {
                        info("Server.unBanUser", "User not admin");
                        return ExtraTopLevelOperators.DefaultAsyncBuilder.Zero();
                    }
                    var bans = UserStore.RemoveBan(guid);
                    Func<RConClient.Client, FSharpAsync<int>> unbanAll = client => client.UnbanAll();
                    // unbanall goes first, because if it were sent after the banuser commands it
                    // would clear the bans just put back. A GUID with two stored bans is sent
                    // twice.
                    return onEveryInstance("Server.unBanUser", bans.Select(b => (Func<RConClient.Client, FSharpAsync<int>>)(client => client.BanUser(b.Guid))).Prepend(unbanAll).ToArray());
                }));
        }

        /// <summary>Sends the commands to each instance in turn, through its queue, and logs the answers.</summary>
        private static FSharpAsync<Unit> onEveryInstance(string caller, params Func<RConClient.Client, FSharpAsync<int>>[] commands)
        {
            async Task run()
            {
                foreach (var instance in ServerState.MessageQueues)
                {
                    var queue = instance.Value;
                    foreach (var command in commands)
                    {
                        // Each command is awaited before the next, so they reach an instance in
                        // list order; an exception ends run and skips the remaining instances.
                        var status = await FSharpAsync.StartAsTask(queue.Run(new Lazy<FSharpAsync<int>>(() => command(queue.Client))), null, null);
                        info(caller, string.Format("{0}: {1}", instance.Key, status));
                    }
                }
            }
            // run starts here, when onEveryInstance is called, not when the returned async is run;
            // both callers call it only inside their admin-checked continuation.
            return FSharpAsync.AwaitTask(run());
        }
    }
}
