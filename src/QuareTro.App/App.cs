/*
 * Starts the WPF app behind a license gate: the license service is initialized and, until it
 * allows launch, a mandatory activation dialog repeats, and only then is the main window shown.
 * Unhandled dispatcher exceptions are reported in a message box and marked handled.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using QuareTro.Wpf;
using QuareTro.Wpf.Services.Licensing;
using QuareTro.Wpf.Views;

namespace QuareTro.App;

public class App : Application
{
    [STAThread]
    public static void Main() => new App().Run();

    protected override void OnStartup(StartupEventArgs e)
    {
        // Explicit shutdown keeps the app running while activation dialogs close before any main
        // window exists.
        ShutdownMode = ShutdownMode.OnExplicitShutdown;
        QuareTroWpfBootstrap.EnsureInitialized();
        Current.DispatcherUnhandledException += OnDispatcherUnhandledException;
        base.OnStartup(e);

        var svc = LicenseService.Instance;
        svc.Initialize();
        while (!svc.CanLaunch())
        {
            var act = new ActivationWindow(mandatoryGate: true)
            {
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                ShowInTaskbar = true,
            };
            act.ShowDialog();
            // Initialized again so the checks below see the state left after the dialog.
            svc.Initialize();
            // Cancelling or closing the dialog ends startup.
            if (act.DialogResult != true)
            {
                Shutdown();
                return;
            }
            if (svc.CanLaunch())
                break;
            MessageBox.Show(
                "Activation was not finished. Paste the license key from your purchase email, or Quit to exit.",
                "QuareTro activation",
                MessageBoxButton.OK,
                MessageBoxImage.Information);
        }

        var mainWindow = new QuareTro.Wpf.MainWindow();
        MainWindow = mainWindow;
        // Closing the main window now ends the app.
        ShutdownMode = ShutdownMode.OnMainWindowClose;
        mainWindow.Show();
    }

    private static void OnDispatcherUnhandledException(
        object sender,
        DispatcherUnhandledExceptionEventArgs e)
    {
        // A failure while showing the message is swallowed.
        try
        {
            MessageBox.Show(
                "An unexpected error occurred.\n\n" + e.Exception.Message,
                "QuareTro",
                MessageBoxButton.OK,
                MessageBoxImage.Error);
        }
        catch
        {
        }

        // Marking it handled keeps the app running.
        e.Handled = true;
    }
}
