// Console start of the stand-in for the game's server (see Server.cs):
//   dotnet run --project stubs/SeasonServer -- <port> [data folder]
// It listens on 127.0.0.1:<port> until stopped; the data folder defaults to the program's own.
using System;
using System.Threading;

namespace SeasonServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port;
            if (args.Length < 1 || !int.TryParse(args[0], out port))
            {
                Console.Error.WriteLine("usage: SeasonServer <port> [data folder]");
                return 2;
            }
            Server server = new Server(args.Length > 1 ? args[1] : AppContext.BaseDirectory);
            server.Start(port);
            Console.WriteLine("SeasonServer listening on http://127.0.0.1:" + port + "/");

            ManualResetEvent stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) =>
            {
                e.Cancel = true;
                stop.Set();
            };
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => stop.Set();
            stop.WaitOne();
            server.Stop();
            return 0;
        }
    }
}
