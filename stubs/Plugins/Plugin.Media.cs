// Stand-in of Xam.Plugin.Media (Plugin.Media, Plugin.Media.Abstractions): package not served here.
// The gallery is a folder of this machine (MediaImplementation.GalleryFolder): picking a photo takes the newest
// image file in it, an empty gallery is the user cancelling. This machine has no camera.
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media.Abstractions
{
    public enum PhotoSize
    {
        Full,
        MaxWidthHeight,
    }

    public class PickMediaOptions
    {
        public PhotoSize PhotoSize { get; set; } = PhotoSize.Full;
        public int? MaxWidthHeight { get; set; }
        public int CompressionQuality { get; set; } = 100;
    }

    public class StoreCameraMediaOptions : PickMediaOptions
    {
        public bool SaveToAlbum { get; set; }
    }

    /// <summary>A picked or taken photo: the file on this machine (no resizing is done here).</summary>
    public class MediaFile : IDisposable
    {
        bool _disposed;

        public MediaFile(string path) => Path = path;

        public string Path { get; }

        public Stream GetStream()
        {
            if (_disposed)
                throw new ObjectDisposedException(nameof(MediaFile));
            return File.OpenRead(Path);
        }

        public void Dispose() => _disposed = true;
    }
}

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static MediaImplementation Current { get; } = new MediaImplementation();
    }

    public class MediaImplementation
    {
        static readonly string[] ImageExtensions = { ".jpg", ".jpeg", ".png", ".gif", ".bmp", ".webp" };
        static string _galleryFolder;

        internal MediaImplementation()
        {
        }

        /// <summary>The phone's photo gallery; by default the folder Pictures in the app's files folder.</summary>
        public static string GalleryFolder
        {
            get => _galleryFolder ?? Path.Combine(Android.App.Application.FilesDir, "Pictures");
            set => _galleryFolder = value;
        }

        public bool IsPickPhotoSupported => true;
        public bool IsTakePhotoSupported => true;
        public bool IsCameraAvailable => false;

        public Task<bool> Initialize() => Task.FromResult(true);

        public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null)
        {
            var folder = new DirectoryInfo(GalleryFolder);
            var newest = folder.Exists
                ? folder.EnumerateFiles().Where(f => ImageExtensions.Contains(f.Extension.ToLowerInvariant()))
                    .OrderByDescending(f => f.LastWriteTimeUtc).FirstOrDefault()
                : null;
            Console.WriteLine(newest == null ? "[gallery] no photo to pick: cancelled" : "[gallery] picked " + newest.Name);
            return Task.FromResult(newest == null ? null : new MediaFile(newest.FullName));
        }

        public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options) =>
            Task.FromException<MediaFile>(new NotSupportedException("This phone has no camera."));
    }
}
