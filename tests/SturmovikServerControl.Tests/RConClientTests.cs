/*
 * Tests an RCon client that frames each packet as a two-byte little-endian length followed by
 * ASCII text, and ends each message with a NUL byte. Peer sets up a loopback listener that takes
 * exactly one connection and runs a scripted exchange on it. The scripted tests can then check the
 * exact bytes the client sends and feed it chosen replies. A separate test drives
 * ClientMessageQueue against a real GameServer through restarts and a wrong password. The last
 * test checks the field-by-field ordering of the result records.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using DServer;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;
using RConClient;
using Xunit;

public class RConClientTests
{
    /// <summary>
    /// Runs the F# async with no options and no cancellation token, so xunit can await its result
    /// as a Task.
    /// </summary>
    static Task<T> Start<T>(FSharpAsync<T> computation) => FSharpAsync.StartAsTask(computation, null, null);

    static async Task<byte[]> ReadPacket(Stream stream)
    {
        var header = new byte[2];
        await stream.ReadExactlyAsync(header);
        // Length is low byte first; for example bytes 0xFF, 0xFF give 65535, the largest payload
        // one packet can carry.
        var payload = new byte[header[0] | (header[1] << 8)];
        await stream.ReadExactlyAsync(payload);
        return payload;
    }

    /// <summary>
    /// Callers keep text at most 65535 characters so the length fits the two header bytes.
    /// </summary>
    static Task WritePacket(Stream stream, string text) =>
        stream.WriteAsync(new byte[] { (byte)text.Length, (byte)(text.Length >> 8) }.Concat(Encoding.ASCII.GetBytes(text)).ToArray()).AsTask();

    /// <summary>A client connected to a one-connection loopback peer running script.</summary>
    static Client Peer(Func<Stream, Task> script)
    {
        // Port 0 lets the OS choose a free port, which is read back from LocalEndpoint when
        // connecting.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        // The script task is never awaited, so a test sees the script only through what the client
        // receives, or through a timeout.
        _ = Task.Run(async () =>
        {
            using var peer = await listener.AcceptTcpClientAsync();
            // Listening stops after the first accept, so each Peer serves a single client.
            listener.Stop();
            await script(peer.GetStream());
        });
        var tcp = new TcpClient();
        tcp.Connect(IPAddress.Loopback, ((IPEndPoint)listener.LocalEndpoint).Port);
        return new Client(tcp.GetStream());
    }

    [Fact]
    public async Task QueueDrivesTheStandInAndReconnects()
    {
        var players = Path.GetTempFileName();
        // Fields are name;playerId;profileId, and the first name holds a comma and a pipe to check
        // they come back intact.
        File.WriteAllLines(players, new[] { "Ace, the|first;id-1;prof-1", "Bob;id-2;prof-2" });
        var server = new GameServer(0, "admin", "secret", players);
        server.Start();
        var queue = new ClientMessageQueue("127.0.0.1", server.Port, "admin", "secret");
        // The Lazy reads queue.Client only when the queue runs it, so a request made after a
        // reconnect uses the new client; failures come back as a null option.
        Task<FSharpOption<T>> Run<T>(Func<Client, FSharpAsync<T>> request) =>
            Start(queue.Run(new Lazy<FSharpAsync<T>>(() => request(queue.Client))));
        try
        {
            Assert.Equal(7, (await Run(client => client.ServerStatus())).Value);
            Assert.Equal(1, (await Run(client => client.OpenSds("Multiplayer/Dogfight/test.msnbin"))).Value);
            Assert.Equal(1, (await Run(client => client.ServerStatus())).Value);
            await Task.Delay(100);
            var sps = (await Run(client => client.GetSPS())).Value;
            Assert.True(0 < sps.Minimum && sps.Minimum <= sps.Average && sps.Average <= sps.Maximum && sps.Current <= sps.Maximum);
            var list = (await Run(client => client.GetPlayerList())).Value.Value;
            Assert.Equal(new[] { ("Ace, the|first", "id-1", "prof-1"), ("Bob", "id-2", "prof-2") }, list.Select(p => (p.Name, p.PlayerId, p.ProfileId)));
            Assert.Equal("STATUS=1", (await Run(client => client.ServerInput("ReqKill"))).Value);
            // Once the server is stopped, Run yields null instead of throwing, and the same queue
            // reconnects after Start.
            server.Stop();
            Assert.Null(await Run(client => client.ServerStatus()));
            server.Start();
            Assert.Equal(1, (await Run(client => client.ServerStatus())).Value);
            var intruder = new ClientMessageQueue("127.0.0.1", server.Port, "admin", "wrong");
            // A wrong password also yields null rather than an exception.
            Assert.Null(await Start(intruder.Run(new Lazy<FSharpAsync<int>>(() => intruder.Client.ServerStatus()))));
        }
        finally
        {
            server.Stop();
            File.Delete(players);
        }
    }

    [Fact(Timeout = 10000)]
    public async Task LongTextIsSplitOverPacketsBothWays()
    {
        var sent = new List<byte[]>();
        var answer = new string('a', 70000);
        var client = Peer(async stream =>
        {
            // Reads packets until one ends in NUL, the end-of-message marker.
            do sent.Add(await ReadPacket(stream)); while (sent[^1][^1] != 0);
            await WritePacket(stream, answer.Substring(0, 65535));
            // The reply is split the same way, so the client must join the packets and drop the
            // trailing NUL.
            await WritePacket(stream, answer.Substring(65535) + "\0");
        });
        var input = new string('x', 70000);
        Assert.Equal(answer, await Start(client.ServerInput(input)));
        // The request "serverinput " (12 chars) + 70000 + NUL is 70013 bytes, giving packets of
        // 65535 and 4478.
        Assert.Equal(new[] { 65535, 12 + 70000 + 1 - 65535 }, sent.Select(packet => packet.Length));
        Assert.Equal("serverinput " + input + "\0", Encoding.ASCII.GetString(sent.SelectMany(packet => packet).ToArray()));
    }

    [Fact(Timeout = 10000)]
    public async Task AnswersAreParsedAndDecoded()
    {
        var answers = new Queue<string>(new[]
        {
            "STATUS=1&curSps=49.5&minSps=12&maxSps=50.25&avgSps=48",
            "STATUS=1&playerList=cId,ingameStatus,ping,name,playerId,profileId|3,2,40,A%2Cb%7Cc+d%26e,p%3D1,pr1|4,0,5,x,p2,pr2",
            "STATUS=7",
        });
        var client = Peer(async stream =>
        {
            // The peer ignores what it reads and answers each request with the next queued reply.
            while (answers.Count > 0)
            {
                await ReadPacket(stream);
                await WritePacket(stream, answers.Dequeue() + "\0");
            }
        });
        Assert.Equal(new StepPerSecData(49.5f, 12f, 50.25f, 48f), await Start(client.GetSPS()));
        Assert.Equal(new[] { new PlayerData(3, 2, 40, "A,b|c d&e", "p=1", "pr1"), new PlayerData(4, 0, 5, "x", "p2", "pr2") },
            (await Start(client.GetPlayerList())).Value);
        // The STATUS=7 reply to a player-list request yields null.
        Assert.Null(await Start(client.GetPlayerList()));
        // With the replies used up, the script ends and disposes the connection, so the next
        // request fails with ConnectionException.
        await Assert.ThrowsAsync<ConnectionException>(() => Start(client.ServerStatus()));
    }

    [Fact]
    public void RecordsBreakTiesOnTheRemainingFieldsInOrder()
    {
        // The first fields tie, so 2 < 3 in the second field decides, even though 9 > 0 later.
        Assert.True(new StepPerSecData(1, 2, 9, 0).CompareTo(new StepPerSecData(1, 3, 0, 0)) < 0);
        Assert.True(new StepPerSecData(1, 2, 9, 0).CompareTo(new StepPerSecData(1, 2, 3, 5)) > 0);
        Assert.True(((IStructuralComparable)new StepPerSecData(1, 2, 3, 4)).CompareTo(new StepPerSecData(1, 2, 3, 5), Comparer.Default) < 0);
        Assert.True(new StepPerSecData(1, 2, 3, 4).Equals(new StepPerSecData(1, 2, 3, 4)));
        Assert.False(new StepPerSecData(1, 2, 3, 4).Equals(new StepPerSecData(1, 2, 3, 5)));
        var player = new PlayerData(1, 2, 3, "b", "p", "q");
        Assert.True(player.CompareTo(new PlayerData(1, 3, 0, "a", "p", "q")) < 0);
        Assert.True(player.CompareTo(new PlayerData(1, 2, 4, "a", "p", "q")) < 0);
        // A null name orders before "b" here, and the later fields are never reached.
        Assert.True(player.CompareTo(new PlayerData(1, 2, 3, null, "z", "z")) > 0);
        Assert.True(player.CompareTo(new PlayerData(1, 2, 3, "b", "o", "z")) > 0);
        Assert.True(player.CompareTo(new PlayerData(1, 2, 3, "b", "p", "r")) < 0);
        Assert.True(((IStructuralComparable)player).CompareTo(new PlayerData(1, 2, 3, "B", "p", "q"), Comparer.Default) > 0);
    }
}
