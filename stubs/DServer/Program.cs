// Stand-in for the game's dedicated server: the console entry point of GameServer.
using System;

namespace DServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 4)
            {
                Console.Error.WriteLine("usage: DServer <port> <login> <password> <playersFile>");
                return 1;
            }
            var server = new GameServer(int.Parse(args[0]), args[1], args[2], args[3]);
            server.Start();
            Console.WriteLine("DServer: RCon on 127.0.0.1:{0}, players from {1}", server.Port, args[3]);
            server.Stopped.Wait();
            Console.WriteLine("DServer: shut down");
            return 0;
        }
    }
}
