using System.Threading.Tasks;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;

namespace PelnoVo
{
    public static class Utils
    {
        /// <summary>
        /// Asks for the permission when it is not granted yet; true once it is granted.
        /// </summary>
        public static async Task<bool> CheckPermissions(Permission permission)
        {
            var status = await CrossPermissions.Current.CheckPermissionStatusAsync(permission);
            if (status != PermissionStatus.Granted)
            {
                var results = await CrossPermissions.Current.RequestPermissionsAsync(permission);
                results.TryGetValue(permission, out status);
            }
            return status == PermissionStatus.Granted;
        }
    }
}
