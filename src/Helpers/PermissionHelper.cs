/*
 * Checks runtime permissions through the Permissions plugin and requests any that are not yet
 * granted. Before a request, it first shows a modal explanation when the platform says one is due.
 * CheckPermissions walks the given permissions in order, uses the built-in rationale text for
 * each, and stops at the first one that ends up not granted. CheckPermission catches any
 * exception, logs it through App.NLogLogger and reports false.
 */
using MivoVan.Services;
using Plugin.Permissions.Abstractions;
using System.Collections.Generic;
using Plugin.Permissions;
using System;
using NLog;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace MivoVan.Helpers
{
    public class PermissionHelper
    {
        private readonly Dictionary<Permission, string> _defaultRationaleMessages;

        public PermissionHelper()
        {
            _defaultRationaleMessages =
                new Dictionary<Permission, string>()
                {
                    {
                        Permission.Camera,
                        "To capture photos and share them with other users the application needs access to your camera!"
                    },
                    {
                        Permission.Storage,
                        "The application needs storage permissions to save pictures or other data!"
                    },
                    {
                        Permission.Photos,
                        "To share photos with other users the application needs access to your photos!"
                    }
                };
        }

        /// <summary>
        /// Called with no permissions, the loop does nothing and the result is true.
        /// </summary>
        public async Task<bool> CheckPermissions(params Permission[] permissions)
        {
            foreach (var permission in permissions)
            {
                // Only Camera, Storage and Photos have a default message. Any other permission
                // makes this indexer throw KeyNotFoundException here, outside CheckPermission's
                // try block.
                var permissionResult = await CheckPermission(permission, _defaultRationaleMessages[permission]);
                if (!permissionResult)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Checks if the given permission has been granted, if not will display a modal dialog with the given rationale message and then request it.
        /// </summary>
        /// <param name="permission"></param>
        /// <param name="rationaleMessage"></param>
        public async Task<bool> CheckPermission(Permission permission, string rationaleMessage)
        {
            try
            {
                var status = await CrossPermissions.Current.CheckPermissionStatusAsync(permission);

                if (status != PermissionStatus.Granted)
                {
                    // A Camera status of Unknown is neither explained nor requested. It falls
                    // through and counts as granted in the final check.
                    if (permission != Permission.Camera || status != PermissionStatus.Unknown)
                    {
                        var shouldShowRationalMessage = await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(permission);
                        if (shouldShowRationalMessage)
                        {
                            // The title uses the enum name, for example "Camera permission
                            // needed".
                            await ModalDialogService.ShowModalDialog($"{permission} permission needed", rationaleMessage, "OK");
                        }

                        var dictionaryResult =
                            await CrossPermissions.Current.RequestPermissionsAsync(new[] { permission });

                        // If the result lacks the permission, status keeps its value from the
                        // first check, which is not Granted, so false is returned.
                        if (dictionaryResult.ContainsKey(permission))
                        {
                            status = dictionaryResult[permission];
                        }
                    }
                }

                return (status == PermissionStatus.Granted || (permission == Permission.Camera && status == PermissionStatus.Unknown));
            }
            catch (Exception e)
            {
                App.NLogLogger.Error(e, $"{permission} check error.");
            }

            return false;
        }
    }
}
