/*
 * Help window that shows the disclaimer text and the license status from the shared
 * LicenseService. Its buttons open the activation dialog, re-enable the startup disclaimer, or
 * close the window. RefreshLicenseStatus is public so the label and button text can be re-synced
 * after the license changes elsewhere.
 */
using System.Windows;
using QuareTro.Builder.Services;
using QuareTro.Wpf.Services.Licensing;
using QuareTro.Wpf.Views;

namespace QuareTro.Builder;

public partial class HelpWindow : Window
{
    /// <summary>
    /// The process-wide singleton, so status read here matches what other windows see.
    /// </summary>
    private readonly LicenseService _license = LicenseService.Instance;

    public HelpWindow()
    {
        InitializeComponent();
        DisclaimerText.Text =
            "Disclaimer: QuareTro Builder provides material estimates and layout diagrams for non-structural " +
            "surface goods—such as wall and roof sheathing, drywall, floor underlayment, and deck boards—based strictly on dimensions and options you enter. The app places standard sheet or board modules on wall elevations, plan views, and developed roof faces to suggest counts and schematic layouts; it does not perform cut-list optimization, nesting, or detailed shop cut patterns. The software does not calculate structural loads, size framing members, lay out studs or joists, or check building codes. Counts, dimensions, and diagrams are approximations for estimation only; waste and stagger settings are yours to align with site practice. You are responsible for verifying measurements on site, accounting for job conditions, and confirming totals against approved plans and structural engineering documents before ordering or cutting. The developer is not liable for construction delays, ordering or field errors, or material variances on the job site.";
        RefreshLicenseStatus();
    }

    /// <summary>Refresh masked key / expiry labels after returning from the main window.</summary>
    public void RefreshLicenseStatus()
    {
        // Initialize runs before reading the status on every refresh, including the one from the
        // constructor.
        _license.Initialize();
        LicenseStatusText.Text = _license.GetStatusUiText();
        // The same button views an existing license or enters a new one; only its caption changes.
        EnterKeyButton.Content = _license.IsLicensed ? "View license…" : "Enter license key…";
    }

    private void EnterKeyButton_OnClick(object sender, RoutedEventArgs e)
    {
        // The modal dialog is owned by this window. Labels refresh only when it returns true, so a
        // cancelled dialog leaves them as they were.
        var dialog = new ActivationWindow(false) { Owner = this };
        if (dialog.ShowDialog() == true)
        {
            RefreshLicenseStatus();
        }
    }

    private void ShowDisclaimerAgainButton_OnClick(object sender, RoutedEventArgs e)
    {
        // Only clears the stored hide flag; as the message says, the effect appears at the next
        // start.
        DisclaimerAckStore.SetHideOnStartup(false);
        MessageBox.Show(
            "The full disclaimer will appear the next time you start QuareTro Builder.",
            "QuareTro Builder",
            MessageBoxButton.OK,
            MessageBoxImage.Information);
    }

    private void CloseButton_OnClick(object sender, RoutedEventArgs e) => Close();
}
