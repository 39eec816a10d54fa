// Stand-in for the game's multi-user servers (the entrance server and the runtime server), which are not in this
// code: runs both on this machine until Ctrl+C.
using System;
using System.Globalization;
using System.Threading;

namespace MultiUserServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int entrancePort = args.Length > 0 ? int.Parse(args[0], CultureInfo.InvariantCulture) : Server.DEFAULT_ENTRANCE_PORT;
            int runtimePort = args.Length > 1 ? int.Parse(args[1], CultureInfo.InvariantCulture) : Server.DEFAULT_RUNTIME_PORT;
            string host = args.Length > 2 ? args[2] : Server.DEFAULT_HOST;

            using (var server = new Server(entrancePort, runtimePort, host))
            {
                server.Start();
                var stop = new ManualResetEventSlim();
                Console.CancelKeyPress += (sender, e) => { e.Cancel = true; stop.Set(); };
                stop.Wait();
            }
            return 0;
        }
    }
}
