using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;

namespace RConClient
{
    /// <summary>
    /// The remote console commands over one connected stream. Requests must not overlap; the
    /// ClientMessageQueue sends them one at a time.
    /// </summary>
    public sealed class Client
    {
        /// <summary>
        /// The 2-byte length limits a packet to 65535 bytes. Longer text goes out in full packets
        /// that do not end in 0, and the packet ending in 0 closes it.
        /// </summary>
        internal const int PacketLimit = 65535;

        private readonly Stream stream;

        public Client(Stream stream)
        {
            this.stream = stream;
        }

        /// <summary>
        /// The async does nothing until it is started, and does it again on each start. Unlike
        /// Async.AwaitTask it raises the task's own exception, not an AggregateException around it,
        /// so callers can catch ConnectionException.
        /// </summary>
        private static FSharpAsync<T> DelayTask<T>(Func<Task<T>> body)
        {
            return FSharpAsync.FromContinuations(FSharpFunc<Tuple<FSharpFunc<T, Unit>, FSharpFunc<Exception, Unit>, FSharpFunc<OperationCanceledException, Unit>>, Unit>.FromConverter(continuations =>
            {
                body().ContinueWith(task =>
                {
                    if (task.IsFaulted)
                    {
                        continuations.Item2.Invoke(task.Exception.InnerException);
                    }
                    else if (task.IsCanceled)
                    {
                        continuations.Item3.Invoke(new OperationCanceledException());
                    }
                    else
                    {
                        continuations.Item1.Invoke(task.Result);
                    }
                });
                return null;
            }));
        }

        public FSharpAsync<int> Auth(string login, string password)
        {
            return this.StatusOf(string.Format("auth {0} {1}", login, password));
        }

        public FSharpAsync<int> ServerStatus()
        {
            return this.StatusOf("serverstatus");
        }

        public FSharpAsync<StepPerSecData> GetSPS()
        {
            return DelayTask(async () =>
            {
                var answer = Client.ParseAnswer(await this.Send("getsps"));
                float Figure(string key) => float.Parse(WebUtility.UrlDecode(answer[key]), CultureInfo.InvariantCulture);
                return new StepPerSecData(Figure("curSps"), Figure("minSps"), Figure("maxSps"), Figure("avgSps"));
            });
        }

        public FSharpAsync<FSharpOption<PlayerData[]>> GetPlayerList()
        {
            return DelayTask(async () =>
            {
                var answer = Client.ParseAnswer(await this.Send("getplayerlist"));
                if (Client.StatusCode(answer) != 1)
                {
                    return FSharpOption<PlayerData[]>.None;
                }
                string table;
                answer.TryGetValue("playerList", out table);
                // The separators come unencoded and every field encoded, so a ',' or '|' in a
                // name is still %2C or %7C when the table is split. The first row is the header.
                var players = (table ?? "").Split('|').Skip(1).Where(row => row.Length > 0).Select(row =>
                {
                    var fields = row.Split(',').Select(WebUtility.UrlDecode).ToArray();
                    return new PlayerData(int.Parse(fields[0]), int.Parse(fields[1]), int.Parse(fields[2]), fields[3], fields[4], fields[5]);
                });
                return FSharpOption<PlayerData[]>.Some(players.ToArray());
            });
        }

        public FSharpAsync<string> ServerInput(string name)
        {
            return DelayTask(() => this.Send("serverinput " + name));
        }

        public FSharpAsync<int> OpenSds(string path)
        {
            return this.StatusOf("opensds " + path);
        }

        public FSharpAsync<int> MessageAll(string text)
        {
            return this.StatusOf("chatmsg 0 -1 " + text);
        }

        public FSharpAsync<int> Shutdown()
        {
            return this.StatusOf("shutdown");
        }

        public FSharpAsync<int> BanUser(string playerId)
        {
            return this.StatusOf("banuser " + playerId);
        }

        public FSharpAsync<int> UnbanAll()
        {
            return this.StatusOf("unbanall");
        }

        private FSharpAsync<int> StatusOf(string command)
        {
            return DelayTask(async () => Client.StatusCode(Client.ParseAnswer(await this.Send(command))));
        }

        /// <summary>
        /// The values stay encoded: the player table has to be split before its fields are decoded.
        /// </summary>
        private static Dictionary<string, string> ParseAnswer(string text)
        {
            var answer = new Dictionary<string, string>();
            foreach (var pair in text.Split('&'))
            {
                int cut = pair.IndexOf('=');
                if (cut > 0)
                {
                    answer[pair.Substring(0, cut)] = pair.Substring(cut + 1);
                }
            }
            return answer;
        }

        /// <summary>
        /// An answer without STATUS gives 0, which no caller takes for success.
        /// </summary>
        private static int StatusCode(Dictionary<string, string> answer)
        {
            string status;
            return (answer.TryGetValue("STATUS", out status) ? int.Parse(WebUtility.UrlDecode(status)) : 0);
        }

        /// <summary>
        /// Sends one command and returns the whole answer text. A closed (EndOfStreamException),
        /// broken or disposed stream throws ConnectionException.
        /// </summary>
        private async Task<string> Send(string command)
        {
            try
            {
                var request = Encoding.ASCII.GetBytes(command + "\0");
                for (int offset = 0; offset < request.Length; offset += PacketLimit)
                {
                    // Length and text go out in one write, so no small segment waits for an ACK.
                    int length = Math.Min(PacketLimit, request.Length - offset);
                    var packet = new byte[length + 2];
                    packet[0] = (byte)length;
                    packet[1] = (byte)(length >> 8);
                    Array.Copy(request, offset, packet, 2, length);
                    await stream.WriteAsync(packet, 0, packet.Length);
                }
                var answer = new StringBuilder();
                while (true)
                {
                    var header = new byte[2];
                    await stream.ReadExactlyAsync(header);
                    var payload = new byte[header[0] | (header[1] << 8)];
                    await stream.ReadExactlyAsync(payload);
                    if (payload.Length > 0 && payload[payload.Length - 1] == 0)
                    {
                        return answer.Append(Encoding.ASCII.GetString(payload, 0, payload.Length - 1)).ToString();
                    }
                    answer.Append(Encoding.ASCII.GetString(payload));
                }
            }
            catch (Exception exception) when (exception is IOException || exception is ObjectDisposedException)
            {
                throw new ConnectionException();
            }
        }
    }
}
