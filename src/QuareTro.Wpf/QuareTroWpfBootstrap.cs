/*
 * Prepares a WPF host once per process. The static constructor hooks assembly resolution so
 * dependencies are loaded from this DLL's own folder. EnsureInitialized creates an Application if
 * none exists, then applies a light or dark Wpf.Ui theme through reflection depending on
 * IsCabinetLogicHost. Set IsCabinetLogicHost before the first EnsureInitialized call, because
 * later calls return early.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows;

namespace QuareTro.Wpf;

public static class QuareTroWpfBootstrap
{
    private static bool _initialized;
    public static bool IsCabinetLogicHost { get; set; }

    static QuareTroWpfBootstrap()
    {
        // Runs before any static member is first used, so the handler is in place before theme
        // reflection tries to load Wpf.Ui.
        AppDomain.CurrentDomain.AssemblyResolve += ResolveFromQuareTroDirectory;
    }

    public static void EnsureInitialized()
    {
        if (_initialized)
        {
            return;
        }

        if (Application.Current == null)
        {
            var application = new Application();
            // The created Application is not shut down when windows close; the host must call
            // Shutdown.
            application.ShutdownMode = ShutdownMode.OnExplicitShutdown;
        }

        if (IsCabinetLogicHost)
        {
            TryApplyLightTheme();
        }
        else
        {
            TryApplyDarkTheme();
        }
        _initialized = true;
    }

    private static Assembly? ResolveFromQuareTroDirectory(object? sender, ResolveEventArgs args)
    {
        try
        {
            var name = new AssemblyName(args.Name);
            if (string.IsNullOrWhiteSpace(name.Name))
            {
                return null;
            }

            var directory = Path.GetDirectoryName(typeof(QuareTroWpfBootstrap).Assembly.Location);
            if (string.IsNullOrEmpty(directory))
            {
                return null;
            }

            var candidate = Path.Combine(directory, name.Name + ".dll");
            return File.Exists(candidate) ? Assembly.LoadFrom(candidate) : null;
        }
        catch
        {
            // Returning null lets normal resolution failure proceed.
            return null;
        }
    }

    private static void TryApplyLightTheme()
    {
        TryApplyApplicationTheme("Light");
    }

    private static void TryApplyDarkTheme()
    {
        TryApplyApplicationTheme("Dark");
    }

    private static void TryApplyApplicationTheme(string themeName)
    {
        try
        {
            // Wpf.Ui is looked up by name, so if it is absent the current theme stays unchanged.
            var themeManagerType = Type.GetType("Wpf.Ui.Appearance.ApplicationThemeManager, Wpf.Ui");
            var applicationThemeType = Type.GetType("Wpf.Ui.Appearance.ApplicationTheme, Wpf.Ui");

            if (themeManagerType is null || applicationThemeType is null)
            {
                return;
            }

            var theme = Enum.Parse(applicationThemeType, themeName);
            var applyMethod = themeManagerType.GetMethod("Apply", BindingFlags.Public | BindingFlags.Static);
            applyMethod?.Invoke(null, new[] { theme });
        }
        catch
        {
            // Preserve standalone behavior when Wpf.Ui theme APIs are unavailable.
        }
    }
}
