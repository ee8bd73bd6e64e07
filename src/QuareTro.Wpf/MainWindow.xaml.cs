/*
 * Main window that, once loaded, tries to apply a Mica backdrop through the Wpf.Ui library by
 * reflection, so the window still works when that library or its members are absent.
 */
using System.Windows;

namespace QuareTro.Wpf;

public partial class MainWindow
{
    public MainWindow()
    {
        InitializeComponent();
        Loaded += (_, _) => TryApplyMicaBackdrop(this);
    }

    private static void TryApplyMicaBackdrop(Window window)
    {
        try
        {
            // Types are found by assembly-qualified name; if either is missing, the method returns
            // quietly.
            var managerType = Type.GetType("Wpf.Ui.Appearance.WindowBackdropManager, Wpf.Ui");
            var backdropType = Type.GetType("Wpf.Ui.Appearance.WindowBackdropType, Wpf.Ui");
            if (managerType is null || backdropType is null)
                return;

            // Enum.Parse throws if the member does not exist, and the catch below absorbs that.
            var micaValue = Enum.Parse(backdropType, "Mica");
            managerType.GetMethod("ApplyBackdrop", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static)
                ?.Invoke(null, [window, micaValue]);
        }
        catch
        {
            // Non-fatal: window still works without Mica backdrop.
        }
    }
}
