// Stand-in for the game's backend: the command line that runs it beside the example.
using System;
using System.Threading;

namespace GameServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: GameServer <port> <data.json> [tcpPort]");
                return 2;
            }

            int port = int.Parse(args[0]);
            int tcpPort = args.Length > 2 ? int.Parse(args[2]) : port + 1;
            Server server = new Server(args[1]);
            server.Start(port, tcpPort);
            Console.WriteLine("GameServer listening on " + server.Url + " (realtime on 127.0.0.1:" + server.TcpPort + ")");
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
