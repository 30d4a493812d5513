// Stand-in of the FFImageLoading.Forms assembly (package Xamarin.FFImageLoading.Forms, not served here), with the two
// core FFImageLoading types the app names (ITransformation, CacheType). Only what the app's XAML and C# use.
// Nothing is drawn or downloaded on this machine: CachedImage only holds its values as bindable properties.
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace FFImageLoading.Work
{
    /// <summary>A transformation applied to the loaded bitmap (e.g. FFImageLoading.Transformations.RoundedTransformation).</summary>
    public interface ITransformation { }
}

namespace FFImageLoading.Cache
{
    public enum CacheType { Memory, Disk, All, None }
}

namespace FFImageLoading.Forms
{
    using FFImageLoading.Cache;
    using FFImageLoading.Work;

    public class CachedImage : View
    {
        static BindableProperty Create<T>(string name, T defaultValue = default) =>
            BindableProperty.Create(name, typeof(T), typeof(CachedImage), defaultValue);

        public static readonly BindableProperty SourceProperty = Create<ImageSource>(nameof(Source));
        public static readonly BindableProperty AspectProperty = Create(nameof(Aspect), Aspect.AspectFit);
        public static readonly BindableProperty LoadingPlaceholderProperty = Create<ImageSource>(nameof(LoadingPlaceholder));
        public static readonly BindableProperty ErrorPlaceholderProperty = Create<ImageSource>(nameof(ErrorPlaceholder));
        public static readonly BindableProperty RetryCountProperty = Create(nameof(RetryCount), 3);
        public static readonly BindableProperty DownsampleToViewSizeProperty = Create(nameof(DownsampleToViewSize), false);
        public static readonly BindableProperty BitmapOptimizationsProperty = Create(nameof(BitmapOptimizations), true);
        public static readonly BindableProperty CacheTypeProperty = Create(nameof(CacheType), CacheType.All);
        public static readonly BindableProperty TransformationsProperty = BindableProperty.Create(nameof(Transformations),
            typeof(List<ITransformation>), typeof(CachedImage), defaultValueCreator: _ => new List<ITransformation>());

        [TypeConverter(typeof(ImageSourceConverter))]
        public ImageSource Source { get => (ImageSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
        public Aspect Aspect { get => (Aspect)GetValue(AspectProperty); set => SetValue(AspectProperty, value); }
        [TypeConverter(typeof(ImageSourceConverter))]
        public ImageSource LoadingPlaceholder { get => (ImageSource)GetValue(LoadingPlaceholderProperty); set => SetValue(LoadingPlaceholderProperty, value); }
        [TypeConverter(typeof(ImageSourceConverter))]
        public ImageSource ErrorPlaceholder { get => (ImageSource)GetValue(ErrorPlaceholderProperty); set => SetValue(ErrorPlaceholderProperty, value); }
        public int RetryCount { get => (int)GetValue(RetryCountProperty); set => SetValue(RetryCountProperty, value); }
        public bool DownsampleToViewSize { get => (bool)GetValue(DownsampleToViewSizeProperty); set => SetValue(DownsampleToViewSizeProperty, value); }
        public bool BitmapOptimizations { get => (bool)GetValue(BitmapOptimizationsProperty); set => SetValue(BitmapOptimizationsProperty, value); }
        public CacheType CacheType { get => (CacheType)GetValue(CacheTypeProperty); set => SetValue(CacheTypeProperty, value); }
        /// <summary>Applied in order to the loaded image; XAML fills it as a content collection.</summary>
        public List<ITransformation> Transformations { get => (List<ITransformation>)GetValue(TransformationsProperty); set => SetValue(TransformationsProperty, value); }
    }

    /// <summary>string -> ImageSource: an absolute non-file URI gives a UriImageSource, anything else a FileImageSource.</summary>
    public class ImageSourceConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            if (string.IsNullOrWhiteSpace(value)) return null;
            value = value.Trim();
            return Uri.TryCreate(value, UriKind.Absolute, out var uri) && uri.Scheme != "file"
                ? ImageSource.FromUri(uri) : ImageSource.FromFile(value);
        }
    }
}
