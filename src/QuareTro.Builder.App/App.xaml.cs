/*
 * Gates WPF startup: the license service must allow launching, then a disclaimer may need
 * acknowledging, before the main window opens. The loop shows the mandatory activation dialog
 * again until launch is allowed or the user closes it without confirming.
 */
using System.Windows;
using QuareTro.Wpf.Services.Licensing;
using QuareTro.Wpf.Views;

namespace QuareTro.Builder.App;

public partial class App : Application
{
    protected override void OnStartup(StartupEventArgs e)
    {
        base.OnStartup(e);
        // Closing the gate or disclaimer dialog must not end the app before the main window is set.
        ShutdownMode = ShutdownMode.OnExplicitShutdown;
        var lic = LicenseService.Instance;
        lic.Initialize();
        while (!lic.CanLaunch())
        {
            var win = new ActivationWindow(mandatoryGate: true)
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                ShowInTaskbar = true
            };
            win.ShowDialog();
            // Reloads license state so the checks below see any activation made in the dialog.
            lic.Initialize();
            if (win.DialogResult != true)
            {
                Shutdown(0);
                return;
            }
            if (lic.CanLaunch())
                break;
            // Reached only when the dialog returned true but launch is still not allowed; the loop
            // then shows the gate again.
            MessageBox.Show(
                "Activation was not finished. Paste the license key from your purchase email, or Quit to exit.",
                "QuareTro Builder — license",
                MessageBoxButton.OK,
                MessageBoxImage.Information);
        }

        if (QuareTro.Builder.Services.DisclaimerAckStore.ShouldShowOnStartup())
        {
            var d = new DisclaimerWindow();
            if (d.ShowDialog() != true)
            {
                Shutdown(0);
                return;
            }
        }

        var main = new MainWindow { WindowStartupLocation = WindowStartupLocation.CenterScreen };
        MainWindow = main;
        // Set only after MainWindow is assigned, so closing it ends the app.
        ShutdownMode = ShutdownMode.OnMainWindowClose;
        main.Show();
    }
}
