/*
 * Modal startup disclaimer whose body text is set in code. Pressing Continue can store a
 * do-not-show-again choice, then closes the dialog with a positive result.
 */
using System.Windows;
using QuareTro.Builder.Services;

namespace QuareTro.Builder;

public partial class DisclaimerWindow : Window
{
    public DisclaimerWindow()
    {
        InitializeComponent();
        DisclaimerBody.Text = "Disclaimer: QuareTro Builder provides material estimates and layout diagrams for non-structural surface goods—such as wall and roof sheathing, drywall, floor underlayment, and deck boards—based strictly on dimensions and options you enter. The app places standard sheet or board modules on wall elevations, plan views, and developed roof faces to suggest counts and schematic layouts; it does not perform cut-list optimization, nesting, or detailed shop cut patterns. The software does not calculate structural loads, size framing members, lay out studs or joists, or check building codes. Counts, dimensions, and diagrams are approximations for estimation only; waste and stagger settings are yours to align with site practice. You are responsible for verifying measurements on site, accounting for job conditions, and confirming totals against approved plans and structural engineering documents before ordering or cutting. The developer is not liable for construction delays, ordering or field errors, or material variances on the job site.";
    }

    private void Continue_OnClick(object sender, RoutedEventArgs e)
    {
        // IsChecked is a nullable bool, so only an explicit check stores the preference; an
        // unchecked box leaves any stored value as it is.
        if (DontShowAgainCheck.IsChecked == true)
            DisclaimerAckStore.SetHideOnStartup(true);

        // Setting DialogResult makes ShowDialog return true; this is only allowed when the window
        // was opened with ShowDialog.
        DialogResult = true;
        Close();
    }
}
