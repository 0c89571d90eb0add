// Stand-in for the game's dedicated server (DServer): answers its remote console (RCon) commands
// on 127.0.0.1 as /work/shared/DESIGN.md describes them and prints each command it gets.
// Players file: one player a line, "name;playerId;profileId" (the name holds no ';'); it is read
// on each getplayerlist, blank or short lines are skipped, a missing file means no players.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace DServer
{
    public sealed class GameServer
    {
        private readonly string login;
        private readonly string password;
        private readonly string playersFile;
        private readonly object gate = new object();
        private readonly HashSet<string> banned = new HashSet<string>();
        private TcpListener listener;
        private CancellationTokenSource running;
        private TaskCompletionSource stopped;
        private string mission;
        private double currentSps, minimumSps = double.MaxValue, maximumSps, spsSum;
        private long ticks;

        /// <param name="port">0 takes a free port; Port then tells which, also for a later Start.</param>
        public GameServer(int port, string login, string password, string playersFile)
        {
            this.Port = port;
            this.login = login;
            this.password = password;
            this.playersFile = playersFile;
        }

        public int Port { get; private set; }

        /// <summary>Completes when Stop runs, also after a shutdown command.</summary>
        public Task Stopped => stopped.Task;

        public void Start()
        {
            listener = new TcpListener(IPAddress.Loopback, Port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            running = new CancellationTokenSource();
            stopped = new TaskCompletionSource();
            _ = this.Tick(running.Token);
            _ = this.Accept(listener, running.Token);
        }

        /// <summary>Closes the listener and, through the token, every open connection.</summary>
        public void Stop()
        {
            running.Cancel();
            listener.Stop();
            stopped.TrySetResult();
        }

        /// <summary>Steps of about 20 ms; each step's rate goes into the four figures.</summary>
        private async Task Tick(CancellationToken token)
        {
            // The rates here come from timing a 20 ms Task.Delay, not from any simulation, so they
            // sit near or below 50 whatever mission is open. A real server's figures follow its
            // game load.
            var clock = Stopwatch.StartNew();
            while (!token.IsCancellationRequested)
            {
                var before = clock.Elapsed.TotalSeconds;
                await Task.Delay(20);
                var sps = 1 / (clock.Elapsed.TotalSeconds - before);
                lock (gate)
                {
                    (currentSps, minimumSps, maximumSps, spsSum, ticks) = (sps, Math.Min(minimumSps, sps), Math.Max(maximumSps, sps), spsSum + sps, ticks + 1);
                }
            }
        }

        private async Task Accept(TcpListener listening, CancellationToken token)
        {
            while (!token.IsCancellationRequested)
            {
                _ = this.Serve(await listening.AcceptTcpClientAsync(), token);
            }
        }

        private async Task Serve(TcpClient connection, CancellationToken token)
        {
            using (connection)
            {
                var stream = connection.GetStream();
                bool authed = false;
                while (true)
                {
                    // A request may go on over packets until one ends in 0, as an answer does.
                    var text = new List<byte>();
                    do
                    {
                        var header = new byte[2];
                        await stream.ReadExactlyAsync(header, token);
                        var payload = new byte[header[0] | (header[1] << 8)];
                        await stream.ReadExactlyAsync(payload, token);
                        text.AddRange(payload);
                    }
                    while (text.Count == 0 || text[text.Count - 1] != 0);
                    var request = Encoding.ASCII.GetString(text.ToArray(), 0, text.Count - 1);
                    Console.WriteLine("DServer: {0}", request);
                    var words = request.Split(' ', 2);
                    string argument = words.Length > 1 ? words[1] : "";
                    if (words[0] == "auth")
                    {
                        authed = argument == login + " " + password;
                    }
                    string answer = !authed ? "STATUS=6" : (words[0] == "auth" ? "STATUS=1" : this.Answer(words[0], argument));
                    var bytes = Encoding.ASCII.GetBytes(answer + "\0");
                    for (int offset = 0; offset < bytes.Length; offset += 65535)
                    {
                        int length = Math.Min(65535, bytes.Length - offset);
                        var packet = new byte[] { (byte)length, (byte)(length >> 8) }.Concat(bytes.Skip(offset).Take(length)).ToArray();
                        await stream.WriteAsync(packet, 0, packet.Length);
                    }
                    if (words[0] == "shutdown")
                    {
                        this.Stop();
                    }
                }
            }
        }

        private string Answer(string command, string argument)
        {
            lock (gate)
            {
                // Commands are only stored or acknowledged here. opensds just records the name,
                // banuser only hides that id from getplayerlist, and chatmsg and serverinput do
                // nothing. The real server loads the mission, removes and bans the player, and
                // delivers the message or input.
                switch (command)
                {
                    case "serverstatus":
                        return mission == null ? "STATUS=7" : "STATUS=1";
                    case "opensds":
                        mission = argument;
                        return "STATUS=1";
                    case "getsps":
                        return string.Format(CultureInfo.InvariantCulture, "STATUS=1&curSps={0}&minSps={1}&maxSps={2}&avgSps={3}",
                            (float)currentSps, (float)(ticks == 0 ? 0 : minimumSps), (float)maximumSps, (float)(ticks == 0 ? 0 : spsSum / ticks));
                    case "getplayerlist":
                        return mission == null ? "STATUS=7" : "STATUS=1&playerList=" + this.PlayerTable();
                    case "banuser":
                        banned.Add(argument);
                        return "STATUS=1";
                    case "unbanall":
                        banned.Clear();
                        return "STATUS=1";
                    case "serverinput":
                    case "chatmsg":
                    case "shutdown":
                        return "STATUS=1";
                    default:
                        return "STATUS=3";
                }
            }
        }

        /// <summary>Each field URL-encoded, the separators not; cId counts from 1, status and ping are 0.</summary>
        private string PlayerTable()
        {
            var lines = File.Exists(playersFile) ? File.ReadAllLines(playersFile) : new string[0];
            var players = lines.Select(line => line.Split(';')).Where(fields => fields.Length >= 3 && !banned.Contains(fields[1]));
            var rows = players.Select((fields, index) => string.Join(",",
                new[] { (index + 1).ToString(), "0", "0", fields[0], fields[1], fields[2] }.Select(WebUtility.UrlEncode)));
            return string.Join("|", new[] { "cId,ingameStatus,ping,name,playerId,profileId" }.Concat(rows));
        }
    }
}
