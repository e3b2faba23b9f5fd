using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using MimeRel.Phone;
using MimeRel.Server;
using Xamarin.Forms.Platform.Android;
using ZXing.Net.Mobile.Forms;

namespace MimeRel.Tests
{
    /// <summary>
    /// One run of the app as a user has it: the server stand-in on a free port of 127.0.0.1, a fresh
    /// data folder, and the app started from its launcher activity on the phone stand-in.
    /// </summary>
    public sealed class AppSession : IDisposable
    {
        readonly string dataDir = Path.Combine(Path.GetTempPath(), "mimerel-test-" + Guid.NewGuid().ToString("N"));

        public RunningServer Server { get; }
        public Screen Phone { get; private set; }

        public AppSession(bool serverUp = true)
        {
            Environment.SetEnvironmentVariable("MIMEREL_DATA_DIR", dataDir);
            Server = ServerHost.Start();
            if (!serverUp)
            {
                Server.Stop();
            }
            Environment.SetEnvironmentVariable("MIMEREL_API_URL", Server.BaseUrl);
            PhoneHost.Reset();
            Plugin.Permissions.CrossPermissions.Reset();
            Com.OneSignal.OneSignal.Reset();
            Rg.Plugins.Popup.Services.PopupNavigation.Reset();
            Phone = Screen.Start();
        }

        /// <summary>Runs each command line in turn and returns the screen after the last one.</summary>
        public string Run(params string[] commands)
        {
            string screen = Phone.Show();
            foreach (var command in commands)
            {
                screen = Phone.Run(command);
            }
            return screen;
        }

        /// <summary>Closes the app and starts it again from its icon, keeping its data.</summary>
        public string Restart()
        {
            PhoneHost.Reset();
            Phone = Screen.Start();
            return Phone.Show();
        }

        /// <summary>Signs a seed driver in and returns the trip selection page.</summary>
        public string SignIn(string dni = "30111222", string password = "1234")
        {
            return Run("type txtDNI " + dni, "type txtPassword " + password, "tap btnLogin");
        }

        /// <summary>Signs the seed driver in and opens the preselected regular trip (1520).</summary>
        public string OpenTrip()
        {
            SignIn();
            return Run("tap btnTravel");
        }

        /// <summary>
        /// The camera decodes a code in two frames before the app has handled the first one, and
        /// returns the screen afterwards.
        /// </summary>
        public string ScanTwice(ZXing.BarcodeFormat format, string text)
        {
            var camera = (ZXingScannerView)Phone.Find("zxing");
            var result = new ZXing.Result(text, null, null, format);
            PhoneHost.Invoke(() =>
            {
                camera.RaiseScanResult(result);
                camera.RaiseScanResult(result);
            });
            return Phone.Show();
        }

        public void Dispose()
        {
            PhoneHost.Reset();
            Server.Dispose();
            Environment.SetEnvironmentVariable("MIMEREL_DATA_DIR", null);
            try { Directory.Delete(dataDir, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }
    }

    /// <summary>
    /// A gateway in front of a server that is down: it answers every request on 127.0.0.1 with
    /// an empty 502. The app is pointed at it while it runs.
    /// </summary>
    public sealed class EmptyReplyServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        readonly string previousUrl = Environment.GetEnvironmentVariable("MIMEREL_API_URL");

        public EmptyReplyServer()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            Task.Run(async () =>
            {
                while (listener.IsListening)
                {
                    var context = await listener.GetContextAsync();
                    context.Response.StatusCode = 502;
                    context.Response.Close();
                }
            });
            Environment.SetEnvironmentVariable("MIMEREL_API_URL", "http://127.0.0.1:" + port);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("MIMEREL_API_URL", previousUrl);
            listener.Close();
        }
    }
}
