/*
 * Wraps Xamarin.Essentials permission calls and reduces the returned status to granted or not
 * granted.
 */
using System;
using System.Threading.Tasks;
using Ixnovik.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Permissions = Xamarin.Essentials.Permissions;

namespace Ixnovik.Helpers
{
    public static class PermissionHelper
    {
        public static async Task<bool> RequestPermissionAsync(Permissions.BasePermission permission)
        {
            try
            {
                // Any exception from the request is swallowed and reported as not granted.
                var status = await permission.RequestAsync();
                return status == PermissionStatus.Granted;
            }
            catch (Exception) { }

            return false;
        }

        public static async Task<bool> CheckPermission(Permissions.BasePermission permission)
        {
            // Reads the status without prompting the user; exceptions here reach the caller.
            var status = await permission.CheckStatusAsync();
            return status == PermissionStatus.Granted;
        }
    }
}
