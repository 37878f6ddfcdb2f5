// Stand-in server as a program: --port (default 5080), --data (default seed.json beside it),
// --photos (where POD photos are saved, default ./photos).
using System;
using System.IO;
using System.Threading;

namespace PelnoVo.Server
{
    static class Program
    {
        static void Main(string[] args)
        {
            int port = 5080;
            string data = Path.Combine(AppContext.BaseDirectory, "seed.json"), photos = Path.GetFullPath("photos");
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--port": port = int.Parse(args[i + 1]); break;
                    case "--data": data = args[i + 1]; break;
                    case "--photos": photos = Path.GetFullPath(args[i + 1]); break;
                }
            }
            var server = CarrierServer.Start(port, data, photos);
            Console.WriteLine("Carrier lookup: " + server.Lookup);
            Console.WriteLine("Every carrier is on credit hold until billing marks it paid.");
            new ManualResetEvent(false).WaitOne();
        }
    }
}
