using System.IO;
using System.Reflection;

namespace QuareTro.Wpf.Services;

/// <summary>
/// Per-user data folder of the running program. QuareTro Builder and QuareTro each get their own
/// folder, so their trial clocks, licence files and preferences stay apart. Callers create it.
/// </summary>
public static class AppDataPaths
{
    /// <summary>
    /// <c>%LOCALAPPDATA%\QuareTro Builder</c> when the program's entry assembly is a QuareTro Builder
    /// one, otherwise <c>%LOCALAPPDATA%\QuareTro</c>.
    /// </summary>
    public static string AppDirectory { get; } = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
        Assembly.GetEntryAssembly()?.GetName().Name?.StartsWith("QuareTro.Builder", StringComparison.Ordinal) == true
            ? "QuareTro Builder"
            : "QuareTro");
}
