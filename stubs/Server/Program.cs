// Stand-in for the app's REST backend: the coach company's server that TelrevioApi calls (sign-in,
// trips per driver, stops, route sheets, ticket and DNI validation, luggage, buses, checklists,
// fault reports, OV orders, catering, phones, CNRT record, help video), which cannot be had.
// A small ASP.NET Core program on 127.0.0.1 that answers every endpoint the app calls from a seed
// file, keeping its state in memory for the run.
//
//   dotnet run --project stubs/Server [--port N | --urls URL] [--data FILE]
//
// Defaults: http://127.0.0.1:5080 and seed.json beside the program. Endpoints without a path of
// their own live under /api/ (e.g. GET /api/boleto); the rest under /yag/....
using System;

namespace MimeRel.Server
{
    public static class Program
    {
        public const int DefaultPort = 5080;

        public static int Main(string[] args)
        {
            string urls = null;
            string data = null;
            var port = DefaultPort;

            for (var i = 0; i < args.Length; i++)
            {
                var arg = args[i];
                string value = null;
                var eq = arg.IndexOf('=');
                if (arg.StartsWith("--", StringComparison.Ordinal) && eq > 0)
                {
                    value = arg.Substring(eq + 1);
                    arg = arg.Substring(0, eq);
                }
                else if (i + 1 < args.Length && (arg == "--port" || arg == "--urls" || arg == "--data"))
                {
                    value = args[++i];
                }

                switch (arg)
                {
                    case "--port":
                        if (!int.TryParse(value, out port) || port < 0 || port > 65535)
                        {
                            Console.Error.WriteLine("invalid --port: " + value);
                            return 2;
                        }
                        break;
                    case "--urls":
                        urls = value;
                        break;
                    case "--data":
                        data = value;
                        break;
                    case "-h":
                    case "--help":
                        Console.WriteLine("usage: MimeRel.Server [--port N | --urls URL] [--data SEED.json]");
                        return 0;
                    default:
                        Console.Error.WriteLine("unknown argument: " + args[i]);
                        return 2;
                }
            }

            RunningServer server;
            try
            {
                server = ServerHost.StartAt(urls ?? "http://127.0.0.1:" + port, data, Console.Out);
            }
            catch (Exception e)
            {
                Console.Error.WriteLine("server stand-in could not start: " + e.Message);
                return 1;
            }

            using (server)
            {
                Console.WriteLine("MimeRel server stand-in listening on {0} (seed: {1}, times relative to {2:yyyy-MM-dd HH:mm}). Ctrl+C stops it.",
                    server.BaseUrl, server.SeedSource, server.Anchor);
                Console.Out.Flush();
                server.WaitForShutdown();
            }
            return 0;
        }
    }
}
