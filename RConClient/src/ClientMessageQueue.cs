using System;
using System.Net.Sockets;
using System.Threading.Tasks;
using Microsoft.FSharp.Control;
using Microsoft.FSharp.Core;

namespace RConClient
{
    /// <summary>
    /// Runs the requests for one game server one at a time, in the order they are started, over a
    /// connection it opens and authenticates when needed.
    /// </summary>
    public sealed class ClientMessageQueue
    {
        private static readonly TimeSpan RequestTimeout = TimeSpan.FromSeconds(10);

        private readonly string host;
        private readonly int port;
        private readonly string login;
        private readonly string password;
        private readonly object gate = new object();
        private Task last = Task.CompletedTask;
        private TcpClient connection;
        private Client client;

        public ClientMessageQueue(string host, int port, string login, string password)
        {
            this.host = host;
            this.port = port;
            this.login = login;
            this.password = password;
        }

        /// <summary>
        /// The client of the current connection; null while there is none. Read it inside the
        /// Lazy given to Run, which the queue forces after it has connected.
        /// </summary>
        public Client Client
        {
            get
            {
                return client;
            }
        }

        /// <summary>
        /// Some answer, or None when connecting, authenticating or the request failed or took too
        /// long; a failure drops the connection, so the next request connects again.
        /// </summary>
        public FSharpAsync<FSharpOption<T>> Run<T>(Lazy<FSharpAsync<T>> request)
        {
            return ExtraTopLevelOperators.DefaultAsyncBuilder.Delay(
                FSharpFunc<Unit, FSharpAsync<FSharpOption<T>>>.FromConverter(_ => FSharpAsync.AwaitTask(this.Enqueue(request))));
        }

        private Task<FSharpOption<T>> Enqueue<T>(Lazy<FSharpAsync<T>> request)
        {
            lock (gate)
            {
                var turn = this.RunAfter(last, request);
                last = turn;
                return turn;
            }
        }

        /// <summary>
        /// previous never fails: every error ends here as None.
        /// </summary>
        private async Task<FSharpOption<T>> RunAfter<T>(Task previous, Lazy<FSharpAsync<T>> request)
        {
            await previous;
            try
            {
                var work = this.Connected(request);
                if (await Task.WhenAny(work, Task.Delay(RequestTimeout)) != work)
                {
                    throw new TimeoutException(string.Format("No answer within {0} s", RequestTimeout.TotalSeconds));
                }
                return FSharpOption<T>.Some(await work);
            }
            catch (Exception exception)
            {
                Console.Error.WriteLine("RCon {0}:{1}: request failed, dropping the connection: {2}", host, port, exception.Message);
                // Closing the socket also ends a request still waiting after a timeout.
                connection?.Dispose();
                connection = null;
                client = null;
                return FSharpOption<T>.None;
            }
        }

        private async Task<T> Connected<T>(Lazy<FSharpAsync<T>> request)
        {
            if (client == null)
            {
                connection = new TcpClient();
                await connection.ConnectAsync(host, port);
                var candidate = new Client(connection.GetStream());
                int status = await FSharpAsync.StartAsTask(candidate.Auth(login, password), null, null);
                if (status != 1)
                {
                    throw new Exception(string.Format("Authorisation failed (STATUS={0})", status));
                }
                client = candidate;
            }
            return await FSharpAsync.StartAsTask(request.Value, null, null);
        }
    }
}
