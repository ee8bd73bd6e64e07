using System.Windows.Media.Imaging;

namespace QuareTro.Wpf;

/// <summary>Help pictures shipped as resources under <c>Assets/Help</c>.</summary>
internal static class HelpAssets
{
    /// <summary>
    /// Loads <c>Assets/Help/{fileName}</c> as a frozen bitmap. False for a null or empty name and for a
    /// file that is missing or cannot be read; callers then show text only.
    /// </summary>
    internal static bool TryLoadBitmap(string? fileName, out BitmapSource? bitmap)
    {
        bitmap = null;
        if (string.IsNullOrWhiteSpace(fileName))
            return false;

        try
        {
            var image = new BitmapImage();
            image.BeginInit();
            image.UriSource = new Uri(QuareTroPackUris.Base + "Assets/Help/" + fileName.Trim(), UriKind.Absolute);
            // OnLoad reads the whole file here, so a missing resource fails inside this try.
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.EndInit();
            image.Freeze();
            bitmap = image;
            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }
}
