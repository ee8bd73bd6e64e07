using System.IO;
using System.Windows;

namespace QuareTro.Wpf;

/// <summary>
/// Lets a host application embed the QuareTro workspace.
/// </summary>
public static class QuareTroWorkspaceLoader
{
    /// <summary>Creates a workspace control.</summary>
    public static UIElement CreateWorkspace()
    {
        return new QuareTroWorkspace();
    }

    /// <summary>Full path of QuareTro.Wpf.dll.</summary>
    public static string AssemblyPath => typeof(QuareTroWorkspaceLoader).Assembly.Location;

    /// <summary>Last write time (UTC) of the assembly file, or <see cref="DateTime.MinValue"/> when it is missing.</summary>
    public static DateTime AssemblyLastWriteUtc =>
        File.Exists(AssemblyPath) ? File.GetLastWriteTimeUtc(AssemblyPath) : DateTime.MinValue;

    /// <summary>Imports host project parts into the workspace grid on the workspace's UI thread.</summary>
    public static void ImportProjectParts(UIElement workspace, IReadOnlyList<HostProjectPartRow> parts, bool replaceExisting = true)
    {
        // Only workspaces made by CreateWorkspace are accepted. Any other element throws.
        if (workspace is not QuareTroWorkspace ws)
            throw new InvalidOperationException("Workspace is not a QuareTroWorkspace instance.");

        // Runs directly on the UI thread. Otherwise it marshals synchronously, so the import has
        // finished when this returns.
        if (ws.Dispatcher.CheckAccess())
        {
            ws.ViewModel.ImportHostProjectParts(parts, replaceExisting);
            return;
        }

        ws.Dispatcher.Invoke(() => ws.ViewModel.ImportHostProjectParts(parts, replaceExisting));
    }
}
