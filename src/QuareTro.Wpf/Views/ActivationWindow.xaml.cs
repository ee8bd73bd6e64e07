/*
 * License activation dialog that works either as an optional prompt or as a mandatory gate. In
 * gate mode the secondary button becomes Quit, the window starts in front, and closing is refused
 * while the copy is unlicensed and the trial no longer allows launch, unless the user pressed
 * Quit. Successful activation, an already licensed copy, or continuing the trial closes it with
 * DialogResult true.
 */
using System.Windows;
using QuareTro.Wpf.Services.Licensing;

namespace QuareTro.Wpf.Views;

public partial class ActivationWindow : Window
{
    private readonly LicenseService _license = LicenseService.Instance;
    private readonly bool _mandatoryGate;
    private bool _closingForAppQuit;

    public ActivationWindow(bool mandatoryGate = false, bool showFreeTrialButton = true)
    {
        _mandatoryGate = mandatoryGate;
        InitializeComponent();
        // Called before any license state is read, so the texts and buttons below reflect it.
        _license.Initialize();

        SecondaryButton.Content = mandatoryGate ? "Quit" : "Cancel";
        // In gate mode Escape does not trigger Quit, because the button is not the cancel button.
        SecondaryButton.IsCancel = !mandatoryGate;

        if (mandatoryGate)
        {
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            ShowInTaskbar = true;
            Topmost = true;
            // Topmost only until loaded, so the gate appears in front at startup without staying
            // above other windows.
            Loaded += (_, _) => Topmost = false;
            IntroTextBlock.Text = "Your trial has ended. Enter your license key from your purchase email, or Quit to exit.";
        }
        else
        {
            IntroTextBlock.Text = _license.GetActivationIntroText();
        }

        // A licensed copy overrides both intro texts and disables key entry.
        if (_license.IsLicensed)
        {
            KeyTextBox.IsEnabled = false;
            ActivateButton.IsEnabled = false;
            IntroTextBlock.Text = _license.GetStatusUiText();
        }

        // Going on with the trial is offered only while the trial still allows launch on an
        // unlicensed copy.
        if (showFreeTrialButton && !_license.IsLicensed && _license.CanLaunch())
            FreeTrialButton.Visibility = Visibility.Visible;

        ErrorTextBlock.Text = string.Empty;
        ErrorTextBlock.Visibility = Visibility.Collapsed;
    }

    protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
    {
        // _closingForAppQuit lets the Quit button through; any other close, such as the title-bar
        // button, is cancelled.
        if (_mandatoryGate && !_closingForAppQuit && !_license.IsLicensed && !_license.CanLaunch())
        {
            e.Cancel = true;
            return;
        }

        base.OnClosing(e);
    }

    /// <summary>
    /// Both controls are disabled while the activation call is awaited so the key cannot be sent
    /// twice. On failure the message is shown and the window stays open; finally turns both
    /// controls back on.
    /// </summary>
    private async void Activate_Click(object sender, RoutedEventArgs e)
    {
        ErrorTextBlock.Visibility = Visibility.Collapsed;
        ErrorTextBlock.Text = string.Empty;

        if (_license.IsLicensed)
        {
            DialogResult = true;
            Close();
            return;
        }

        ActivateButton.IsEnabled = false;
        KeyTextBox.IsEnabled = false;

        try
        {
            var result = await _license.TryActivateAsync(KeyTextBox.Text);
            if (!result.Success)
            {
                ErrorTextBlock.Text = result.Message;
                ErrorTextBlock.Visibility = Visibility.Visible;
                return;
            }

            // Reinitialized after success so the license state is read again before the caller
            // checks it.
            _license.Initialize();
            DialogResult = true;
            Close();
        }
        finally
        {
            KeyTextBox.IsEnabled = true;
            ActivateButton.IsEnabled = true;
        }
    }

    private void FreeTrial_Click(object sender, RoutedEventArgs e)
    {
        DialogResult = true;
        Close();
    }

    private void Secondary_Click(object sender, RoutedEventArgs e)
    {
        // Only in gate mode does this mark a deliberate quit so OnClosing allows it; otherwise it
        // stays false, and OnClosing does not block in that mode anyway.
        _closingForAppQuit = _mandatoryGate;
        DialogResult = false;
        Close();
    }
}
