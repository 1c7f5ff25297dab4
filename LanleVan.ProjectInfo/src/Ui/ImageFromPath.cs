using System;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Imaging;

namespace LanleVan.ProjectInfo.Ui
{
    /// <summary>
    /// A saved cover image (a path) → an image the WPF front can show. Loaded with OnLoad so the
    /// file is read and released at once; a missing or corrupt file shows as absent rather than
    /// raising.
    /// </summary>
    public sealed class ImageFromPath : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is string path) || !File.Exists(path))
            {
                return null;
            }

            try
            {
                var image = new BitmapImage();
                image.BeginInit();
                // OnLoad reads the whole file during EndInit, so the file is not held open after
                // conversion.
                image.CacheOption = BitmapCacheOption.OnLoad;
                // Skips the shared image cache, so a cover replaced under the same path shows its
                // new content.
                image.CreateOptions = BitmapCreateOptions.IgnoreImageCache;
                image.UriSource = new Uri(path, UriKind.Absolute);
                image.EndInit();
                // Frozen so the image can be shared across threads and bindings without change
                // tracking.
                image.Freeze();

                return image;
            }
            catch
            {
                // A corrupt or unreadable file shows as no image, the same as a missing one.
                return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            => Binding.DoNothing;
    }
}
