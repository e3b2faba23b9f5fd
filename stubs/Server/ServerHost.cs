// Stand-in for the app's REST backend: starts the stand-in server (ASP.NET Core minimal API) on
// 127.0.0.1, in this process. Program.Main uses it, and tests start it on a free port with
// ServerHost.Start().
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace MimeRel.Server
{
    public static class ServerHost
    {
        /// <summary>The base path of the endpoints that have no "/yag/..." path of their own.</summary>
        public const string DefaultBasePath = "/api/";

        /// <summary>Starts the server on 127.0.0.1 (port 0 = a free port) with the given seed file (null = seed.json beside the program).</summary>
        public static RunningServer Start(int port = 0, string seedFile = null)
        {
            return StartAt("http://127.0.0.1:" + port, seedFile, null);
        }

        /// <summary>Starts the server on the given URLs (";"-separated); log, when given, gets one line per request.</summary>
        public static RunningServer StartAt(string urls, string seedFile = null, TextWriter log = null)
        {
            string source;
            var seed = Seed.Load(seedFile, out source);
            var now = DateTime.Now;
            var store = new Store(seed, new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0, now.Kind));

            var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions
            {
                Args = new string[0],
                ContentRootPath = AppContext.BaseDirectory,
            });
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls(urls);

            var app = builder.Build();

            app.Use(async (context, next) =>
            {
                // Tolerate "//" inside paths (base path + resource joined with an extra slash).
                var path = context.Request.Path.Value;
                if (path != null && path.Contains("//"))
                {
                    while (path.Contains("//"))
                        path = path.Replace("//", "/");
                    context.Request.Path = path;
                }
                await next();
                if (log != null)
                {
                    lock (log)
                    {
                        log.WriteLine("{0:HH:mm:ss} {1} {2}{3} -> {4}", DateTime.Now, context.Request.Method, context.Request.Path, context.Request.QueryString, context.Response.StatusCode);
                        log.Flush();
                    }
                }
            });
            app.UseRouting();

            Endpoints.Map(app, store, DefaultBasePath);

            app.StartAsync().GetAwaiter().GetResult();

            var addresses = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()?.Addresses?.ToList()
                ?? new List<string>();
            var baseUrl = (addresses.FirstOrDefault(a => a.StartsWith("http://", StringComparison.OrdinalIgnoreCase)) ?? addresses.FirstOrDefault() ?? urls).TrimEnd('/');

            return new RunningServer(app, baseUrl, store.Anchor, source);
        }
    }

    /// <summary>A started stand-in server: its root URL, the moment seed times count from, and Stop.</summary>
    public sealed class RunningServer : IDisposable
    {
        readonly WebApplication app;
        bool stopped;

        internal RunningServer(WebApplication app, string baseUrl, DateTime anchor, string seedSource)
        {
            this.app = app;
            BaseUrl = baseUrl;
            Anchor = anchor;
            SeedSource = seedSource;
            Port = new Uri(baseUrl).Port;
        }

        /// <summary>Root URL, e.g. "http://127.0.0.1:5080" (the value for MIMEREL_API_URL).</summary>
        public string BaseUrl { get; }

        public int Port { get; }

        /// <summary>The start time (to the minute) that the seed's relative times count from.</summary>
        public DateTime Anchor { get; }

        /// <summary>The seed file read (or "(embedded seed.json)").</summary>
        public string SeedSource { get; }

        /// <summary>Waits until the process is asked to stop (Ctrl+C, SIGTERM) or Stop is called.</summary>
        public void WaitForShutdown()
        {
            app.WaitForShutdownAsync().GetAwaiter().GetResult();
        }

        public void Stop()
        {
            if (stopped)
                return;
            stopped = true;
            app.StopAsync().GetAwaiter().GetResult();
            ((IAsyncDisposable)app).DisposeAsync().AsTask().GetAwaiter().GetResult();
        }

        public void Dispose()
        {
            Stop();
        }
    }
}
