/*
 * Observable model of one user image that turns its path into a Xamarin.Forms ImageSource for
 * binding. Setting ImagePath also announces ImageSource, since that is computed from the path on
 * each read.
 */
using System;
using MivoVan.Helpers;
using Xamarin.Forms;

namespace MivoVan.Models
{
    public class ImageModel : ObservableObject
    {
        private string _imagePath;

        private bool _isProfile;

        private bool _isEnabled = true;

        public ImageModel()
        {
            // Starts with Guid.Empty as its id until one is assigned.
            UserImageId = Guid.Empty;
        }

        public ImageModel(string imagePath)
           : this()
        {
            // Sets the field directly, so no change notification is raised during construction.
            _imagePath = imagePath;
        }
        public Guid UserImageId { get; set; }
        public string ImagePath
        {
            get { return _imagePath; }
            set { SetProperty(ref _imagePath, value, "ImageSource"); }
        }

        public bool IsProfile
        {
            get { return _isProfile; }
            set { SetProperty(ref _isProfile, value); }
        }

        public bool IsEnabled
        {
            get { return _isEnabled; }
            set { SetProperty(ref _isEnabled, value); }
        }

        public ImageSource ImageSource
        {
            get
            {
                // Paths starting with http load from the web and other paths from a local file; a
                // null path shows the add_profile.png image.
                return ImagePath != null
                    ? ImagePath.StartsWith("http")
                        ? ImageSource.FromUri(new Uri(ImagePath))
                        : ImageSource.FromFile(ImagePath)
                    : ImageSource.FromFile("add_profile.png");
            }
        }
    }
}
