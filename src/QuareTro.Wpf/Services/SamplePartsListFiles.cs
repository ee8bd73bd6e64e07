/*
 * Finds the demo parts CSV in Assets/Samples beside the running assembly, returning its full path,
 * or null when the location is unknown or the file is missing.
 */
using System.IO;
using System.Reflection;

namespace QuareTro.Wpf.Services;

internal static class SamplePartsListFiles
{
    public const string DemoPartsListFileName = "QuareTro-Demo-Narrow-Solid.csv";

    public static string? ResolveDemoCsvPath()
    {
        string? baseDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        if (string.IsNullOrEmpty(baseDir))
        {
            return null;
        }

        string path = Path.Combine(baseDir, "Assets", "Samples", DemoPartsListFileName);
        return File.Exists(path) ? path : null;
    }
}
