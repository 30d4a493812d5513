/*
 * Lets the user pick a photo from the gallery or take one with the camera through the Media
 * plugin. It checks permissions first, shows a dialog for each failure and returns null whenever
 * no photo results. The returned MediaFile can be turned into an ImageSource for display.
 */
using System;
using System.Threading.Tasks;
using MivoVan.Helpers;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions.Abstractions;
using Xamarin.Forms;

namespace MivoVan.Services
{
    public class DeviceMediaService
    {
        private readonly PermissionHelper _permissionHelper = new PermissionHelper();
        #region Select photo from gallery
        /// <summary>
        /// By default the longest side is scaled down to 1920 pixels and compression quality is
        /// 100, the plugin's highest. Needs Storage and Photos permission.
        /// </summary>
        public async Task<MediaFile> PickPhotoFromGallery(int maxWidthHeight = 1920, int compressionQuality = 100)
        {
            var isPermitted = await _permissionHelper.CheckPermissions(Permission.Storage, Permission.Photos);

            if (!isPermitted)
            {
                await ModalDialogService.ShowModalDialog("Select photos support", "Unable to select photos.", "OK");
                return null;
            }

            // Initialize must run before the support flags are read.
            await CrossMedia.Current.Initialize();

            if (CrossMedia.Current.IsPickPhotoSupported)
            {
                try
                {
                    return await CrossMedia.Current.PickPhotoAsync(new PickMediaOptions
                    {
                        PhotoSize = PhotoSize.MaxWidthHeight,
                        MaxWidthHeight = maxWidthHeight,
                        CompressionQuality = compressionQuality,
                    });
                }
                catch
                {
                    // A failure in the picker is shown to the user and not rethrown; the method
                    // returns null.
                    await ModalDialogService.ShowModalDialog("Error", "Something went wrong! Please try again.");
                }
            }
            else
            {
                await ModalDialogService.ShowModalDialog("Select photos support", "Unable to select photos.", "OK");
            }

            return null;

        }

        #endregion

        #region Take with camera

        /// <summary>
        /// Also needs Camera permission and an available camera. SaveToAlbum stores the shot in the
        /// device album as well as returning it.
        /// </summary>
        public async Task<MediaFile> CapturePhotoWithCamera(int maxWidthHeight = 1920, int compressionQuality = 100)
        {
            var isPermitted = await _permissionHelper.CheckPermissions(Permission.Storage, Permission.Photos, Permission.Camera);

            if (!isPermitted)
            {
                await ModalDialogService.ShowModalDialog("Photos support", "Unable to take photos.", "OK");
                return null;
            }

            await CrossMedia.Current.Initialize();

            if (CrossMedia.Current.IsTakePhotoSupported && CrossMedia.Current.IsCameraAvailable)
            {
                try
                {
                    return await CrossMedia.Current.TakePhotoAsync(new StoreCameraMediaOptions
                    {
                        PhotoSize = PhotoSize.MaxWidthHeight,
                        MaxWidthHeight = maxWidthHeight,
                        CompressionQuality = compressionQuality,
                        SaveToAlbum = true,
                    });
                }
                catch
                {
                    await ModalDialogService.ShowModalDialog("Error", "Something went wrong! Please try again.");
                }
            }
            else
            {
                await ModalDialogService.ShowModalDialog("Photos support", "Unable to take photos.", "OK");
                return null;
            }

            return null;
        }

        #endregion

        #region Image

        /// <summary>
        /// The lambda calls GetStream each time the image loads, so the file must not be disposed
        /// while the ImageSource is still in use.
        /// </summary>
        public ImageSource GetImageSourceFromMediaFile(MediaFile file)
        {
            return ImageSource.FromStream(() => file.GetStream());
        }

        #endregion
    }
}
