using System.IO;
using QuareTro.Wpf.Services;

namespace QuareTro.Builder.Services;

/// <summary>
/// The "don't show again" choice for the startup disclaimer, kept as a marker file in the per-user
/// app folder. Without the file the disclaimer shows.
/// </summary>
public static class DisclaimerAckStore
{
    private const string FileName = "disclaimer-hidden.flag";

    private static string FilePath => Path.Combine(AppDataPaths.AppDirectory, FileName);

    public static bool ShouldShowOnStartup() => !File.Exists(FilePath);

    /// <summary>True hides the disclaimer from the next start on; false shows it again.</summary>
    public static void SetHideOnStartup(bool hide)
    {
        try
        {
            if (hide)
            {
                Directory.CreateDirectory(AppDataPaths.AppDirectory);
                File.WriteAllText(FilePath, DateTime.UtcNow.ToString("O"));
            }
            else
            {
                File.Delete(FilePath);
            }
        }
        catch
        {
            // A failed write keeps the earlier choice; the window still closes normally.
        }
    }
}
