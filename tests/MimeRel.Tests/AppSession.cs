using System;
using System.IO;
using MimeRel.Phone;
using MimeRel.Server;
using Xamarin.Forms.Platform.Android;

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

        public void Dispose()
        {
            PhoneHost.Reset();
            Server.Dispose();
            Environment.SetEnvironmentVariable("MIMEREL_DATA_DIR", null);
            try { Directory.Delete(dataDir, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }
    }
}
