using System.Globalization;
using System.Windows;
using System.Windows.Media.Imaging;
using Microsoft.Win32;
using QuareTro.Services;

namespace QuareTro.Wpf.Views;

/// <summary>
/// Edits the sliding / track saw kerf, edge trim, notes and photo. The values are read back from
/// <see cref="Kerf"/>, <see cref="EdgeTrim"/>, <see cref="Notes"/> and <see cref="ImagePath"/> after
/// OK.
/// </summary>
public partial class SlidingSawConfigWindow : Window
{
    public SlidingSawConfigWindow()
    {
        InitializeComponent();
    }

    /// <summary>Kerf in inches, set by OK.</summary>
    public double Kerf { get; private set; }

    /// <summary>Edge trim in inches, set by OK.</summary>
    public double EdgeTrim { get; private set; }

    public string Notes { get; private set; } = string.Empty;

    /// <summary>Photo path, or null when none is chosen.</summary>
    public string? ImagePath { get; private set; }

    /// <summary>Fills the fields with the stored values.</summary>
    public void ApplyStoredPreferences(double kerfInches, double edgeTrimInches, string notes, string? photoPath)
    {
        Kerf = kerfInches;
        EdgeTrim = edgeTrimInches;
        Notes = notes ?? string.Empty;
        KerfTextBox.Text = kerfInches.ToString("0.###", CultureInfo.InvariantCulture);
        EdgeTrimTextBox.Text = edgeTrimInches.ToString("0.###", CultureInfo.InvariantCulture);
        NotesTextBox.Text = Notes;
        SetPhoto(photoPath);
    }

    private void SetPhoto(string? path)
    {
        ImagePath = string.IsNullOrWhiteSpace(path) ? null : path;
        PhotoPathTextBox.Text = ImagePath ?? string.Empty;
        PhotoImage.Source = null;
        PhotoImage.Visibility = Visibility.Collapsed;
        if (ImagePath is null || !System.IO.File.Exists(ImagePath))
            return;

        try
        {
            var image = new BitmapImage();
            image.BeginInit();
            image.UriSource = new Uri(ImagePath, UriKind.Absolute);
            // OnLoad reads the file now, so it is not kept locked while the dialog is open.
            image.CacheOption = BitmapCacheOption.OnLoad;
            image.DecodePixelHeight = 360;
            image.EndInit();
            image.Freeze();
            PhotoImage.Source = image;
            PhotoImage.Visibility = Visibility.Visible;
        }
        catch (Exception)
        {
            // An unreadable picture keeps its path but shows no preview.
        }
    }

    private void BrowsePhoto_Click(object sender, RoutedEventArgs e)
    {
        var dlg = new OpenFileDialog
        {
            Title = "Choose a photo of the saw",
            Filter = "Images (*.png;*.jpg;*.jpeg;*.bmp;*.gif)|*.png;*.jpg;*.jpeg;*.bmp;*.gif|All files (*.*)|*.*"
        };
        if (dlg.ShowDialog(this) == true)
            SetPhoto(dlg.FileName);
    }

    private void ClearPhoto_Click(object sender, RoutedEventArgs e) => SetPhoto(null);

    private void Ok_Click(object sender, RoutedEventArgs e)
    {
        if (!TryReadInches(KerfTextBox.Text, out double kerf) || kerf <= 0)
        {
            ShowError("Enter a kerf greater than zero, e.g. 0.125 or 1/8.");
            return;
        }

        if (!TryReadInches(EdgeTrimTextBox.Text, out double edgeTrim))
        {
            ShowError("Enter an edge trim of zero or more, e.g. 0.25 or 1/4.");
            return;
        }

        Kerf = kerf;
        EdgeTrim = edgeTrim;
        Notes = NotesTextBox.Text ?? string.Empty;
        DialogResult = true;
        Close();
    }

    /// <summary>A number without a unit is taken as inches.</summary>
    private static bool TryReadInches(string text, out double inches)
    {
        inches = 0;
        if (!WoodworkingPhraseParser.TryParse(text, out double value, out MeasurementUnit unit))
            return false;

        inches = WoodworkingPhraseParser.ToInches(value, unit);
        return true;
    }

    private void ShowError(string message)
    {
        ErrorTextBlock.Text = message;
        ErrorTextBlock.Visibility = Visibility.Visible;
    }
}
