/*
 * Previews and prints part labels from the MainViewModel found in DataContext. AttachViewModel
 * moves the PropertyChanged subscription from the old view model to the new one and rebuilds the
 * preview, and closing the window detaches by passing null. RefreshPreview builds the label lines
 * and a FixedDocument through PartLabelPrintService and keeps that document in _document for
 * Print_Click to send to the chosen printer.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using QuareTro.Wpf.Services;
using QuareTro.Wpf.ViewModels;

namespace QuareTro.Wpf.Views;

/// <summary>
/// Previews and prints part labels. The DataContext is the <see cref="MainViewModel"/>: its label
/// options drive the check boxes, and the preview is rebuilt whenever one of them changes.
/// </summary>
public partial class PrintPartLabelsWindow : Window
{
    private const string PrintJobTitle = "QuareTro part labels";

    private MainViewModel? _viewModel;
    private FixedDocument? _document;

    public PrintPartLabelsWindow()
    {
        InitializeComponent();
        DataContextChanged += (_, _) => AttachViewModel(DataContext as MainViewModel);
        // Detaching on close removes the handler, so the view model's event no longer holds this
        // closed window.
        Closed += (_, _) => AttachViewModel(null);
    }

    private void AttachViewModel(MainViewModel? viewModel)
    {
        // The old handler is removed first, so a changed DataContext never leaves two
        // subscriptions refreshing the preview.
        if (_viewModel is not null)
            _viewModel.PropertyChanged -= ViewModel_PropertyChanged;

        _viewModel = viewModel;
        if (_viewModel is not null)
            _viewModel.PropertyChanged += ViewModel_PropertyChanged;

        RefreshPreview();
    }

    private void ViewModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // A null property name does not match, so a general change notification does not rebuild
        // the preview.
        if (e.PropertyName is { } name
            && (name.StartsWith("LabelPrintInclude", StringComparison.Ordinal)
                || name == nameof(MainViewModel.CanPrintSheetNumbers)
                || name == nameof(MainViewModel.PartGroupColumnHeader)))
        {
            RefreshPreview();
        }
    }

    private void RefreshPreview()
    {
        if (_viewModel is null)
        {
            _document = null;
            PreviewViewer.Document = null;
            PrintButton.IsEnabled = false;
            SummaryTextBlock.Text = string.Empty;
            return;
        }

        var lines = _viewModel.BuildPartLabelLines();
        _document = PartLabelPrintService.CreateFixedDocument(
            lines,
            _viewModel.GetPartLabelPrintOptions(),
            _viewModel.PartGroupColumnHeader);
        PreviewViewer.Document = _document;

        bool anyField = _viewModel.HasAnyLabelPrintFieldSelected;
        // The document is still built and shown when no field is chosen, but printing stays
        // disabled until there are lines and at least one field.
        PrintButton.IsEnabled = lines.Count > 0 && anyField;
        if (lines.Count == 0)
        {
            SummaryTextBlock.Text = "No labels: add parts with a name, size and quantity, or run an optimization.";
        }
        else
        {
            SummaryTextBlock.Text = anyField
                ? $"{lines.Count} label(s) on {_document.Pages.Count} sheet(s)."
                : "Choose at least one field to print.";
        }
    }

    private void Print_Click(object sender, RoutedEventArgs e)
    {
        // _document is null only while no view model is attached.
        if (_document is null)
            return;

        // The feed choice is read before the try so the failure message below can refer to it.
        bool rearFeed = RearManualFeedCheckBox.IsChecked == true;
        try
        {
            var dlg = new PrintDialog();
            if (dlg.ShowDialog() != true)
                return;

            // The ticket is set after the printer is chosen, so it can use that printer's bins and
            // media types.
            PartLabelPrintService.ApplyLetterLabelPrintTicket(dlg, rearFeed);
            dlg.PrintDocument(_document.DocumentPaginator, PrintJobTitle);
        }
        catch (Exception ex)
        {
            // Any failure in the dialog, the ticket or printing is reported here instead of
            // closing the window.
            MessageBox.Show(
                this,
                PartLabelPrintService.FormatLabelPrintFailureMessage(ex, rearFeed),
                Title,
                MessageBoxButton.OK,
                MessageBoxImage.Error);
        }
    }
}
