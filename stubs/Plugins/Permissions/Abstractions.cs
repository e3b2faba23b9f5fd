// Stand-in for Plugin.Permissions' abstractions (Plugin.Permissions is not served here): the
// permission kinds, their statuses and the service interface.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Plugin.Permissions.Abstractions
{
    public enum Permission
    {
        Unknown,
        Camera
    }

    public enum PermissionStatus
    {
        Denied,
        Disabled,
        Granted,
        Restricted,
        Unknown
    }

    public interface IPermissions
    {
        Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission);

        /// <summary>True once the user has denied the permission (the system wants an explanation shown).</summary>
        Task<bool> ShouldShowRequestPermissionRationaleAsync(Permission permission);

        /// <summary>Asks the user for each permission not yet granted; returns the status of each.</summary>
        Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions);

        /// <summary>Opens the system's settings screen for this app.</summary>
        bool OpenAppSettings();
    }
}
