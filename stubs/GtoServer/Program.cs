// Stands in for the company's VCSHost XML web service and the third-party job systems the GTO app talks to;
// written from the app's calls, not from any real server. This is the console start:
//   dotnet run --project stubs/GtoServer [-- --urls http://127.0.0.1:5080/] [--data <folder>]
// Without --data it keeps its store in a "data" folder beside the program, seeded from seed.json on first start.
// Tests start the same server in-process: GtoBackEnd.GtoServer.Start(url, dataFolder) ... Stop()/Dispose().
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace GtoBackEnd
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string url = GtoServer.DefaultUrl;
            string data = null;
            for (var i = 0; i < args.Length; i++)
            {
                switch (args[i])
                {
                    case "--urls" when i + 1 < args.Length:
                        url = args[++i].Split(';')[0];
                        break;
                    case "--data" when i + 1 < args.Length:
                        data = args[++i];
                        break;
                    case "-h":
                    case "--help":
                        Console.WriteLine("GtoServer [--urls http://127.0.0.1:5080/] [--data <folder>]");
                        return 0;
                    default:
                        Console.Error.WriteLine("Unknown argument: " + args[i]);
                        return 2;
                }
            }

            using var done = new ManualResetEventSlim();
            using var server = GtoServer.Start(url, data ?? Path.Combine(AppContext.BaseDirectory, "data"), Console.Out);
            Console.WriteLine($"GtoServer (stand-in for VCSHost) listening on {server.Url}VCSHost/VCSHost.svc/ and {server.Url}external/");
            Console.WriteLine($"Data folder: {server.DataFolder}   (Ctrl+C stops)");
            Console.CancelKeyPress += (_, e) => { e.Cancel = true; done.Set(); };
            using var term = PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; done.Set(); });
            done.Wait();
            server.Stop();
            Console.WriteLine("GtoServer stopped.");
            return 0;
        }
    }
}
