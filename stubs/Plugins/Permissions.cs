// Stand-in for Plugin.Permissions (not served here): a permission starts unknown and the request
// answers as the phone's prompt would when the driver allows it, granted.
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.Permissions.Abstractions;

namespace Plugin.Permissions.Abstractions
{
    public enum Permission { Unknown, Camera, Location, Photos, Storage }

    public enum PermissionStatus { Unknown, Denied, Granted }

    public interface IPermissions
    {
        Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission);
        Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions);
    }
}

namespace Plugin.Permissions
{
    public static class CrossPermissions
    {
        public static IPermissions Current { get; } = new PromptPermissions();

        class PromptPermissions : IPermissions
        {
            readonly Dictionary<Permission, PermissionStatus> granted = new Dictionary<Permission, PermissionStatus>();

            public Task<PermissionStatus> CheckPermissionStatusAsync(Permission permission)
            {
                return Task.FromResult(granted.TryGetValue(permission, out var status) ? status : PermissionStatus.Unknown);
            }

            public Task<Dictionary<Permission, PermissionStatus>> RequestPermissionsAsync(params Permission[] permissions)
            {
                // Grants each requested permission with no prompt and returns every permission
                // granted so far; Plugin.Permissions asks the user and answers only for those
                // requested.
                foreach (var permission in permissions)
                    granted[permission] = PermissionStatus.Granted;
                return Task.FromResult(new Dictionary<Permission, PermissionStatus>(granted));
            }
        }
    }
}
