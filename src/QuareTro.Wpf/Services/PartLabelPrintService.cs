/*
 * Builds printable WPF FixedDocuments that place part labels 30 to a letter page, prepares a
 * PrintDialog's ticket for letter label stock with an optional rear or manual input bin, and turns
 * print exceptions into user-facing text. A caller would apply the ticket settings, build the
 * document from PartLabelLine rows filtered by PartLabelPrintOptions, and format any exception
 * thrown while printing. All layout geometry is kept in inches and converted to WPF units only
 * inside CreateFixedDocument. BaseNameFromPartId separately strips a trailing
 * underscore-and-digits suffix from part ids.
 */
using System.Collections.Generic;
using System.Linq;
using System.Printing;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace QuareTro.Wpf.Services;

/// <summary>
/// WPF-only Avery 5160 / 5260–style print (3 × 10 per sheet).
/// </summary>
public static class PartLabelPrintService
{
    /// <summary>
    /// WPF layout units are 1/96 inch, so InToPx maps inches directly to them; for example, 8.5 in
    /// becomes 816.
    /// </summary>
    public const double Dpi = 96d;
    public const double LabelWidthInches = 2.625d;
    public const double LabelHeightInches = 1d;
    public const int Columns = 3;
    public const int RowsPerPage = 10;

    public const double PageWidthInches = 8.5d;
    public const double PageHeightInches = 11d;
    /// <summary>
    /// A 0.5 in top margin plus 10 rows at a 1 in pitch reaches 10.5 in, which leaves 0.5 in at the
    /// bottom of an 11 in page.
    /// </summary>
    public const double TopMarginInches = 0.5d;
    public const double LeftMarginInches = 0.1875d;
    /// <summary>
    /// The pitch exceeds the label width by 0.125 in, which gives a gutter. Three columns span
    /// 0.1875 + 2 × 2.75 + 2.625 = 8.3125 in, which leaves 0.1875 in on the right.
    /// </summary>
    public const double HorizontalPitchInches = 2.75d;
    public const double VerticalPitchInches = 1d;

    public static double InToPx(double inches) => inches * Dpi;

    public static void ApplyLetterLabelPrintTicket(
        PrintDialog printDialog,
        bool useRearManualFeed = false)
    {
        // When there is no ticket, the method returns silently and the dialog is left untouched.
        if (printDialog.PrintTicket is null)
        {
            return;
        }

        printDialog.PrintTicket.PageOrientation = PageOrientation.Portrait;
        printDialog.PrintTicket.PageMediaSize = new PageMediaSize(PageMediaSizeName.NorthAmericaLetter);
        // Capability queries can throw. The catch keeps the portrait and letter settings already
        // written above.
        try
        {
            PrintQueue? queue = printDialog.PrintQueue;
            PrintCapabilities? caps = queue?.GetPrintCapabilities();
            // The Label media type is requested only when the driver lists it. Otherwise the
            // driver's default media type stays.
            if (caps?.PageMediaTypeCapability is { } mediaTypes
                && mediaTypes.Contains(PageMediaType.Label))
            {
                printDialog.PrintTicket.PageMediaType = PageMediaType.Label;
            }

            if (useRearManualFeed)
            {
                // caps may be null here, for example when there is no queue; the call then returns
                // false and leaves the bin unchanged.
                TryApplyRearManualInputBin(printDialog.PrintTicket, caps);
            }
        }
        catch
        {
            // Printer may omit richer capability reports.
        }
    }

    /// <summary>
    /// Picks a manual / rear feeder bin when the driver advertises one (typical stack: main letter bin
    /// plus "Rear / manual" or MP tray driven from the back).
    /// </summary>
    public static bool TryApplyRearManualInputBin(PrintTicket printTicket, PrintCapabilities? capabilities)
    {
        var bins = capabilities?.InputBinCapability;
        // Null capabilities or an empty bin list leave the ticket unchanged and report false.
        if (bins is not { Count: > 0 })
        {
            return false;
        }

        // Groups are tried in order, and the first group with any match wins. A bin matching
        // "rear" is therefore chosen over one matching "manual", even if it comes later in the
        // list.
        string[][] preferenceGroups =
        [
            ["rear"],
            ["manual"],
            ["back"],
            ["mp tray", "multi-purpose", "multipurpose"],
        ];

        foreach (string[] keywords in preferenceGroups)
        {
            InputBin? hit = FindInputBin(bins, keywords);
            if (hit is not null)
            {
                printTicket.InputBin = hit;
                return true;
            }
        }

        return false;
    }

    private static InputBin? FindInputBin(
        System.Collections.Generic.ICollection<InputBin> bins,
        string[] keywords)
    {
        // Bins are scanned in collection order, and the first bin containing any keyword is
        // returned.
        foreach (InputBin bin in bins)
        {
            string label = bin.ToString();
            if (string.IsNullOrWhiteSpace(label))
            {
                continue;
            }

            string lower = label.ToLowerInvariant();
            // Any bin whose text contains "auto" is skipped, even when it also contains a keyword.
            if (lower.Contains("auto", System.StringComparison.Ordinal))
            {
                continue;
            }

            // The keywords are already lowercase, so an ordinal substring test on the lowered text
            // acts case-insensitively.
            if (keywords.Any(keyword => lower.Contains(keyword, System.StringComparison.Ordinal)))
            {
                return bin;
            }
        }

        return null;
    }

    public static string FormatLabelPrintFailureMessage(System.Exception ex, bool useRearManualFeed)
    {
        string message = ex.Message.Trim();
        // This is a keyword heuristic on the message. "Invalid paper size" gets the long
        // letter-sheet guidance, while "Access denied" becomes "Print failed: Access denied".
        if (message.Contains("paper", System.StringComparison.OrdinalIgnoreCase) ||
            message.Contains("size", System.StringComparison.OrdinalIgnoreCase) ||
            message.Contains("media", System.StringComparison.OrdinalIgnoreCase) ||
            message.Contains("letter", System.StringComparison.OrdinalIgnoreCase))
        {
            string feedHint = useRearManualFeed
                ? "Rear / manual feed often has its own paper size in the driver — set that slot to Letter (8.5 × 11), portrait.\n\n"
                : string.Empty;
            return
                "Print failed — paper size or media type mismatch.\n\n" +
                feedHint +
                "QuareTro prints 30 labels on a full letter sheet (8.5\" × 11\"), Avery 5160/5260 style.\n" +
                "In printer preferences: Letter, portrait, 100% scale (not Fit to page).\n\n" +
                "Printer message: " + message;
        }

        return "Print failed: " + message;
    }

    public static FixedDocument CreateFixedDocument(
        IReadOnlyList<PartLabelLine> lines,
        PartLabelPrintOptions options,
        string partGroupColumnCaption)
    {
        var document = new FixedDocument();
        // A letter page is 816 × 1056 units.
        double pageW = InToPx(PageWidthInches);
        double pageH = InToPx(PageHeightInches);
        double labelW = InToPx(LabelWidthInches);
        // The label height is taken from the vertical pitch, so the rows sit edge to edge with no
        // vertical gap.
        double labelH = InToPx(VerticalPitchInches);
        double left0 = InToPx(LeftMarginInches);
        double top0 = InToPx(TopMarginInches);
        double pitchX = InToPx(HorizontalPitchInches);
        double pitchY = InToPx(VerticalPitchInches);
        const int perPage = Columns * RowsPerPage;

        // Empty input yields a document with zero pages instead of one blank page.
        if (lines.Count == 0)
        {
            return document;
        }

        // Each page takes the next 30 lines. For example, 65 lines give pages starting at 0, 30
        // and 60, and the last page holds 5 labels.
        for (int start = 0; start < lines.Count; start += perPage)
        {
            var page = new FixedPage
            {
                Width = pageW,
                Height = pageH,
                Background = Brushes.White,
            };
            var canvas = new Canvas
            {
                Width = pageW,
                Height = pageH,
            };

            for (int slot = 0; slot < perPage; slot++)
            {
                int lineIndex = start + slot;
                // The final page stops at the last line, so its remaining slots stay empty.
                if (lineIndex >= lines.Count)
                {
                    break;
                }

                // Slots fill left to right, then downward. Slot 7 is column 1, row 2, which places
                // it at left 18 + 264 = 282 and top 48 + 2 × 96 = 240.
                int col = slot % Columns;
                int row = slot / Columns;
                double left = left0 + (col * pitchX);
                double top = top0 + (row * pitchY);
                Border label = CreateOneLabel(
                    lines[lineIndex],
                    options,
                    partGroupColumnCaption,
                    labelW,
                    labelH);
                Canvas.SetLeft(label, left);
                Canvas.SetTop(label, top);
                canvas.Children.Add(label);
            }

            page.Children.Add(canvas);
            var content = new PageContent();
            ((System.Windows.Markup.IAddChild)content).AddChild(page);
            document.Pages.Add(content);
        }

        return document;
    }

    private static Border CreateOneLabel(
        PartLabelLine line,
        PartLabelPrintOptions options,
        string groupCaption,
        double labelW,
        double labelH)
    {
        // Text lines stack in a fixed order: name, cut size, material, group tag, then sheet
        // number.
        var stack = new StackPanel { Orientation = System.Windows.Controls.Orientation.Vertical };
        // Each field appears only when its option is on and its value is not blank, and it is
        // trimmed before display.
        if (options.IncludePartName && !string.IsNullOrWhiteSpace(line.Name))
        {
            stack.Children.Add(
                new TextBlock
                {
                    Text = line.Name.Trim(),
                    FontSize = 11d,
                    FontWeight = System.Windows.FontWeights.SemiBold,
                    TextWrapping = System.Windows.TextWrapping.Wrap,
                    Foreground = Brushes.Black,
                });
        }

        if (options.IncludeCutSize && !string.IsNullOrWhiteSpace(line.CutSize))
        {
            stack.Children.Add(
                new TextBlock
                {
                    Text = line.CutSize.Trim(),
                    FontSize = 11d,
                    TextWrapping = System.Windows.TextWrapping.Wrap,
                    Margin = new System.Windows.Thickness(0, 1, 0, 0),
                    Foreground = Brushes.Black,
                });
        }

        if (options.IncludeMaterial && !string.IsNullOrWhiteSpace(line.Material))
        {
            stack.Children.Add(
                new TextBlock
                {
                    Text = line.Material.Trim(),
                    FontSize = 10d,
                    TextWrapping = System.Windows.TextWrapping.Wrap,
                    Margin = new System.Windows.Thickness(0, 1, 0, 0),
                    Foreground = Brushes.Black,
                    Opacity = 0.92d,
                });
        }

        if (options.IncludeGroupTag && !string.IsNullOrWhiteSpace(line.GroupTag))
        {
            // A blank caption falls back to "Tag". For example, the caption "Cabinet" with tag
            // "A3" prints "Cabinet: A3".
            string heading = string.IsNullOrWhiteSpace(groupCaption)
                ? "Tag"
                : groupCaption.Trim();
            stack.Children.Add(
                new TextBlock
                {
                    Text = heading + ": " + line.GroupTag.Trim(),
                    FontSize = 10d,
                    TextWrapping = System.Windows.TextWrapping.Wrap,
                    Margin = new System.Windows.Thickness(0, 1, 0, 0),
                    Foreground = Brushes.Black,
                    Opacity = 0.9d,
                });
        }

        // Only null suppresses this line, so a sheet number of 0 still prints as "Sheet 0".
        if (options.IncludeSheetNumber && line.SheetNumber is not null)
        {
            stack.Children.Add(
                new TextBlock
                {
                    Text = "Sheet " + line.SheetNumber.Value,
                    FontSize = 10d,
                    FontWeight = System.Windows.FontWeights.SemiBold,
                    Margin = new System.Windows.Thickness(0, 2, 0, 0),
                    Foreground = Brushes.Black,
                });
        }

        // With a fixed size and ClipToBounds, text that overflows is cut off at the label edge
        // instead of enlarging the label or spilling into its neighbours.
        return new Border
        {
            Width = labelW,
            Height = labelH,
            BorderBrush = new SolidColorBrush(System.Windows.Media.Color.FromRgb(0x88, 0x88, 0x88)),
            BorderThickness = new System.Windows.Thickness(0.6d),
            Padding = new System.Windows.Thickness(4, 2, 4, 2),
            Child = stack,
            Background = Brushes.White,
            ClipToBounds = true,
        };
    }

    /// <summary>
    /// Removes a trailing underscore followed by digits. "Shelf_12" gives "Shelf", while "Shelf_A",
    /// "_5" and "Shelf_" come back trimmed but otherwise unchanged, and null or blank input gives
    /// an empty string.
    /// </summary>
    public static string BaseNameFromPartId(string? id)
    {
        if (string.IsNullOrWhiteSpace(id))
        {
            return string.Empty;
        }

        int underscore = id.LastIndexOf('_');
        if (underscore <= 0 || underscore >= id.Length - 1)
        {
            return id.Trim();
        }

        string tail = id[(underscore + 1)..];
        // char.IsDigit accepts any Unicode decimal digit, not only ASCII 0–9.
        bool isCloneSuffix = tail.All(char.IsDigit);
        return isCloneSuffix ? id[..underscore].Trim() : id.Trim();
    }

    /// <summary>
    /// Null or blank strings are tolerated when printing, since each field is checked before use. A
    /// null SheetNumber omits the sheet line.
    /// </summary>
    public sealed record PartLabelLine(
        string Name,
        string CutSize,
        string Material,
        string GroupTag,
        int? SheetNumber);

    /// <summary>What to include on each printed sheet label (count is always 30 per page).</summary>
    public sealed class PartLabelPrintOptions
    {
        /// <summary>
        /// Every field is included unless a caller turns it off at initialization.
        /// </summary>
        public bool IncludePartName { get; init; } = true;

        public bool IncludeCutSize { get; init; } = true;

        public bool IncludeMaterial { get; init; } = true;

        public bool IncludeGroupTag { get; init; } = true;

        public bool IncludeSheetNumber { get; init; } = true;
    }
}
