/*
 * Shows a modal message window with a title, body text and an optional help image. Show creates
 * the dialog, picks an owner through ResolveOwner, fills the header and body, and asks
 * HelpAssets.TryLoadBitmap for the image, hiding the image box when that fails. It then blocks in
 * ShowDialog until the close button calls Close.
 */
using System.Windows;
using System.Windows.Controls;

namespace QuareTro.Wpf;

public partial class InfoDialog : Window
{
    /// <summary>
    /// Owner candidates are tried in order: the passed window, then the first active window of the
    /// application, then its main window. The result is null when none is usable, for example when
    /// there is no current Application.
    /// </summary>
    private static Window? ResolveOwner(Window dialog, Window? preferred)
    {
        if (IsUsableOwner(preferred, dialog))
            return preferred;

        var activeOwner = System.Windows.Application.Current?.Windows
            .OfType<Window>()
            .FirstOrDefault(w => w.IsActive && IsUsableOwner(w, dialog));
        if (activeOwner != null)
            return activeOwner;

        var mainWindow = System.Windows.Application.Current?.MainWindow;
        return IsUsableOwner(mainWindow, dialog) ? mainWindow : null;
    }

    /// <summary>
    /// The check keeps the dialog from being chosen as its own owner.
    /// </summary>
    private static bool IsUsableOwner(Window? candidate, Window dialog) =>
        candidate != null && !ReferenceEquals(candidate, dialog);

    public InfoDialog()
    {
        InitializeComponent();
    }

    public static void Show(Window owner, string title, string body, string? helpImageFileName = null)
    {
        var dialog = new InfoDialog { Title = title };
        var resolvedOwner = ResolveOwner(dialog, owner);
        if (resolvedOwner != null)
        {
            dialog.Owner = resolvedOwner;
        }
        else
        {
            // With no owner there is no window to center on, so the dialog centers on the screen
            // instead.
            dialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }
        dialog.HeaderText.Text = title;
        dialog.BodyText.Text = body;
        if (HelpAssets.TryLoadBitmap(helpImageFileName, out var image))
        {
            dialog.HelpImage.Source = image;
            dialog.HelpImageBox.Visibility = Visibility.Visible;
        }
        else
        {
            // The source is cleared and the box collapsed so that a missing or unloadable image
            // leaves no empty space in the layout.
            dialog.HelpImage.Source = null;
            dialog.HelpImageBox.Visibility = Visibility.Collapsed;
        }
        dialog.ShowDialog();
    }

    private void Close_Click(object sender, RoutedEventArgs e) => Close();
}
