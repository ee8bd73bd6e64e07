/*
 * Finds a window fit to own a new dialog and attaches it, centering the dialog over that owner or,
 * if none qualifies, on the screen.
 */
using System;
using System.Linq;
using System.Windows;

namespace QuareTro.Wpf.Services;

/// <summary>
/// <see cref="Window.Owner"/> must be a loaded, visible window with a <see cref="PresentationSource"/>.
/// Falls back to the active window, then the main window, then <see cref="WindowStartupLocation.CenterScreen"/>.
/// </summary>
internal static class WpfDialogOwner
{
    public static Window? Resolve(Window? preferred, Window? dialog = null)
    {
        if (CanOwn(preferred, dialog))
            return preferred;

        // An active window is taken only if it also passes CanOwn; a null Application.Current
        // yields no candidate.
        var active = Application.Current?.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive && CanOwn(w, dialog));
        if (active is not null)
            return active;

        var main = Application.Current?.MainWindow;
        return CanOwn(main, dialog) ? main : null;
    }

    public static void ApplyTo(Window dialog, Window? preferredOwner)
    {
        var owner = Resolve(preferredOwner, dialog);
        if (owner is null)
        {
            dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            return;
        }

        try
        {
            // Assigning Owner can still throw InvalidOperationException; the dialog then falls
            // back to screen centering instead of failing.
            dialog.Owner = owner;
            dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }
        catch (InvalidOperationException)
        {
            dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }
    }

    private static bool CanOwn(Window? candidate, Window? dialog)
    {
        // The dialog itself is excluded, so a window never becomes its own owner.
        if (candidate is null || candidate == dialog)
            return false;
        if (!candidate.IsLoaded)
            return false;
        if (PresentationSource.FromVisual(candidate) is null)
            return false;
        if (candidate.Visibility != Visibility.Visible)
            return false;
        return true;
    }
}
