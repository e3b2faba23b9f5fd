// Stand-in for Plugin.Permissions' CrossPermissions (Plugin.Permissions is not served here): keeps
// a status per permission, starting Unknown. A request asks the phone's user through
// RequestHandler (the system dialog); with no handler set the permission is granted.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions
{
    public static class CrossPermissions
    {
        static PermissionsImplementation current = new PermissionsImplementation();

        public static IPermissions Current
        {
            get { return current; }
        }

        /// <summary>
        /// The system dialog: asked for each permission a request needs, answers the user's choice.
        /// </summary>
        public static Func<Permission, Task<PermissionStatus>> RequestHandler { get; set; }

        /// <summary>Raised when the app opens its system settings screen.</summary>
        public static event Action AppSettingsOpened;

        /// <summary>The user changed a permission in the system settings screen.</summary>
        public static void SetStatus(Permission permission, PermissionStatus status)
        {
            current.SetStatus(permission, status);
        }

        /// <summary>Back to a fresh install: every status Unknown, no RequestHandler, no AppSettingsOpened listener.</summary>
        public static void Reset()
        {
            current = new PermissionsImplementation();
            RequestHandler = null;
            AppSettingsOpened = null;
        }

        internal static void RaiseAppSettingsOpened()
        {
            AppSettingsOpened?.Invoke();
        }
    }

    class PermissionsImplementation : IPermissions
    {
        readonly Dictionary<Permission, PermissionStatus> statuses = new Dictionary<Permission, PermissionStatus>();
        readonly HashSet<Permission> denied = new HashSet<Permission>();

        PermissionStatus GetStatus(Permission permission)
        {
            lock (statuses)
            {
                PermissionStatus status;
                return statuses.TryGetValue(permission, out status) ? status : PermissionStatus.Unknown;
            }
        }

        internal void SetStatus(Permission permission, PermissionStatus status)
        {
            lock (statuses)
            {
                statuses[permission] = status;
                if (status == PermissionStatus.Denied)
                    denied.Add(permission);
            }
        }

        public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission)
        {
            return Task.FromResult(GetStatus(permission));
        }

        public Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission)
        {
            lock (statuses)
                return Task.FromResult(denied.Contains(permission));
        }

        public async Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
        {
            var results = new Dictionary<Permission, PermissionStatus>();
            foreach (var permission in permissions)
            {
                if (results.ContainsKey(permission))
                    continue;

                var status = GetStatus(permission);
                if (status != PermissionStatus.Granted)
                {
                    var handler = CrossPermissions.RequestHandler;
                    status = handler != null ? await handler(permission) : PermissionStatus.Granted;
                    SetStatus(permission, status);
                }
                results[permission] = status;
            }
            return results;
        }

        public bool OpenAppSettings()
        {
            CrossPermissions.RaiseAppSettingsOpened();
            return true;
        }
    }
}
