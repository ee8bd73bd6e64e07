/*
 * Lays out solid-wood board cutting diagrams as landscape Letter pages in a FixedDocument and
 * shows them in a preview window from which they can be printed. BuildPages splits each bracket's
 * boards into page-sized chunks. It decides how many fit from the first board's size and an
 * estimate of the part-list height, and gives each chunk one diagram scale. CreateFixedDocument
 * then turns each chunk into a page: a header, stacked board diagrams, and a combined numbered
 * part list underneath. The page constants feed both the packing math and the drawing code, so the
 * two must change together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;
using QuareTro.Wpf.ViewModels;

namespace QuareTro.Wpf.Services;

public static class SolidBoardLayoutPrintService
{
    /// <summary>
    /// Cached dictionary, created on the first access of LayoutResources and kept for the rest of
    /// the process.
    /// </summary>
    private static ResourceDictionary? _layoutResources;

    /// <summary>
    /// Loads the shared XAML dictionary from this assembly through a relative pack URI; the ??=
    /// means the file is parsed only once.
    /// </summary>
    private static ResourceDictionary LayoutResources => _layoutResources ??= new ResourceDictionary
    {
        Source = new Uri("/QuareTro.Wpf;component/SheetLayoutSharedResources.xaml", UriKind.Relative)
    };

    /// <summary>
    /// Looked up by key on every access; the cast throws if the key is missing or the resource is
    /// not a DataTemplate.
    /// </summary>
    private static DataTemplate PrintCanvasTemplate => (DataTemplate)LayoutResources["SolidBoardLayoutPrintCanvasTemplate"]!;

    public const string DocumentTitle = "Solid wood board layouts";
    /// <summary>
    /// WPF device-independent units are 1/96 inch, so an 11 x 8.5 inch page becomes 1056 x 816
    /// units through InToPx.
    /// </summary>
    public const double Dpi = 96.0;
    public const double PageWidthInches = 11.0;
    public const double PageHeightInches = 8.5;
    public const double MarginInches = 0.35;
    /// <summary>
    /// Only the packing math uses this height for the header; the header row itself sizes to its
    /// text.
    /// </summary>
    public const double HeaderReserveInches = 0.95;
    public const double PartListGapInches = 0.12;
    public const double BoardPadInches = 0.12;
    /// <summary>
    /// Smallest drawn height of a board diagram; narrow boards are enlarged to at least this, which
    /// also limits how many boards a page takes.
    /// </summary>
    public const double MinBoardStripHeightInches = 0.42;
    /// <summary>
    /// BoardLabelHeightPx and BoardRowGapPx are in device-independent units, not inches; the
    /// packing math counts one label and one gap per board.
    /// </summary>
    public const double BoardLabelHeightPx = 16.0;
    public const double BoardRowGapPx = 6.0;

    public static void ShowPrintPreview(
        IReadOnlyList<MainViewModel.SolidBracketLayoutViewModel> brackets,
        string header,
        string meta,
        Window? owner)
    {
        // An empty result, from no brackets or only brackets without boards, means no window is
        // shown at all.
        var pages = BuildPages(brackets);
        if (pages.Count == 0)
            return;

        var doc = CreateFixedDocument(pages, header, meta);
        ShowPreviewWindow(
            doc,
            DocumentTitle,
            "Landscape · outline parts (saves ink) · numbered list under the boards · several boards per page when they fit",
            owner);
    }

    /// <summary>
    /// Opens a non-modal preview window with Print… and Close over a viewer of the document. Shared
    /// with <see cref="SheetLayoutPrintService"/>.
    /// </summary>
    internal static void ShowPreviewWindow(FixedDocument doc, string documentTitle, string hintText, Window? owner)
    {
        var viewer = new DocumentViewer { Document = doc };

        var hint = new TextBlock
        {
            Text = hintText,
            Foreground = new SolidColorBrush(Color.FromRgb(0x45, 0x5A, 0x64)),
            FontSize = 11,
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(8, 0, 8, 4)
        };

        var printBtn = new Button { Content = "Print…", Padding = new Thickness(14, 4, 14, 4), Margin = new Thickness(0, 0, 8, 0), MinWidth = 90 };
        var closeBtn = new Button { Content = "Close", Padding = new Thickness(14, 4, 14, 4), MinWidth = 90 };
        // LastChildFill is off so the right-docked buttons keep their own width instead of the
        // last one stretching across the bar.
        var bar = new DockPanel { LastChildFill = false, Margin = new Thickness(8, 8, 8, 0) };
        DockPanel.SetDock(closeBtn, Dock.Right);
        DockPanel.SetDock(printBtn, Dock.Right);
        // With both docked right, the first child added takes the rightmost slot, so Close sits at
        // the far right and Print… to its left.
        bar.Children.Add(closeBtn);
        bar.Children.Add(printBtn);

        var panel = new DockPanel { LastChildFill = true };
        DockPanel.SetDock(bar, Dock.Top);
        DockPanel.SetDock(hint, Dock.Top);
        panel.Children.Add(bar);
        panel.Children.Add(hint);
        // Added last so LastChildFill gives the viewer all the space below the bar and the hint.
        panel.Children.Add(viewer);

        var win = new Window
        {
            Title = $"Print Preview — {documentTitle}",
            Width = 980,
            Height = 720,
            Content = panel
        };
        // Done before Show so the chosen startup location takes effect when the window opens.
        WpfDialogOwner.ApplyTo(win, owner);

        // Each click opens a fresh print dialog for the same document, and any failure is reported
        // over this preview window.
        printBtn.Click += (_, _) => TryPrint(doc, win, documentTitle);
        closeBtn.Click += (_, _) => win.Close();
        // Show, not ShowDialog: the caller returns at once while the preview stays open.
        win.Show();
    }

    public static void TryPrint(FixedDocument doc, Window owner, string documentTitle = DocumentTitle)
    {
        try
        {
            var dlg = new System.Windows.Controls.PrintDialog();
            // Cancelling returns false, so nothing is printed and no message appears.
            if (dlg.ShowDialog() != true)
                return;

            // Force landscape on the driver.
            if (dlg.PrintTicket is not null)
                dlg.PrintTicket.PageOrientation = System.Printing.PageOrientation.Landscape;

            // Prints through the document's paginator, one sheet per FixedPage built by
            // AddLandscapePage.
            dlg.PrintDocument(doc.DocumentPaginator, documentTitle);
        }
        catch (Exception ex)
        {
            // Any exception from the dialog, the ticket or the print job ends here as an error box
            // owned by the given window.
            MessageBox.Show(owner, $"Print failed: {ex.Message}", documentTitle, MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    private static FixedDocument CreateFixedDocument(
        IReadOnlyList<SolidBoardPrintPage> pages,
        string header,
        string meta)
    {
        var doc = new FixedDocument();
        // Pages keep the order BuildPages produced: brackets in input order, and boards in list
        // order within each bracket.
        foreach (var page in pages)
        {
            var pageHeader = BuildPageHeader(page, header, meta);
            // The scale was fixed during packing, so the body draws exactly what BuildPages
            // measured room for.
            var body = BuildBoardPageBody(page.Boards, page.DiagramScale);
            AddLandscapePage(doc, pageHeader, body);
        }

        return doc;
    }

    /// <summary>
    /// Adds one landscape Letter page: the header on top and the body in the height left below it,
    /// inside the page margins.
    /// </summary>
    internal static void AddLandscapePage(FixedDocument doc, FrameworkElement header, FrameworkElement body)
    {
        // With the current constants this gives a 1056 x 816 page and a 33.6 margin, leaving a
        // 988.8 x 748.8 inner area.
        double pageW = InToPx(PageWidthInches);
        double pageH = InToPx(PageHeightInches);
        double margin = InToPx(MarginInches);
        double innerW = pageW - margin * 2;
        double innerH = pageH - margin * 2;

        var fixedPage = new FixedPage
        {
            Width = pageW,
            Height = pageH,
            Background = Brushes.White
        };

        // The Margin places the inner area inside the page; with a fixed height, the star row gets
        // whatever the auto header row leaves.
        var shell = new Grid
        {
            Width = innerW,
            Height = innerH,
            Margin = new Thickness(margin)
        };
        shell.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        shell.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

        Grid.SetRow(header, 0);
        shell.Children.Add(header);

        Grid.SetRow(body, 1);
        shell.Children.Add(body);

        fixedPage.Children.Add(shell);
        var content = new PageContent();
        ((System.Windows.Markup.IAddChild)content).AddChild(fixedPage);
        doc.Pages.Add(content);
    }

    /// <summary>Packs several boards per landscape page; the part lists share the bottom of the page.</summary>
    private static List<SolidBoardPrintPage> BuildPages(IReadOnlyList<MainViewModel.SolidBracketLayoutViewModel> brackets)
    {
        double innerW = InToPx(PageWidthInches - MarginInches * 2);
        double innerH = InToPx(PageHeightInches - MarginInches * 2);
        // Same figures as ComputePageDiagramScale: 988.8 wide and 657.6 high (748.8 minus the 91.2
        // header reserve), and never below 2 inches.
        double boardAreaH = Math.Max(InToPx(2.0), innerH - InToPx(HeaderReserveInches));
        var pages = new List<SolidBoardPrintPage>();

        foreach (var bracket in brackets)
        {
            // A bracket with no boards produces no page.
            if (bracket.Boards.Count == 0)
                continue;

            var remaining = bracket.Boards.ToList();
            // Every board of the bracket is measured as if it had the first board's length and
            // width.
            var first = remaining[0];
            int i = 0;
            while (i < remaining.Count)
            {
                int left = remaining.Count - i;
                // First guess from diagram sizes alone, ignoring part lists; e.g. a 96 x 8 inch
                // board draws about 84.7 high, 106.7 with label and gap, so floor((657.6 + 6) /
                // 106.7) = 6.
                int boardsPerPage = ComputeBoardsPerPage(first.SourceBoardLengthInches, first.SourceBoardWidthInches, innerW, boardAreaH, left);
                // Shrinks the guess until the chunk's own part lists leave room for it; each pass
                // lowers boardsPerPage by at least one, and a single board is placed without this
                // check.
                while (boardsPerPage > 1)
                {
                    var trial = remaining.Skip(i).Take(boardsPerPage).ToList();
                    double listH = EstimateCombinedListHeight(trial);
                    double availForBoards = boardAreaH - listH - InToPx(PartListGapInches);
                    int fit = ComputeBoardsPerPage(first.SourceBoardLengthInches, first.SourceBoardWidthInches, innerW, availForBoards, boardsPerPage);
                    if (fit >= boardsPerPage)
                        break;
                    // Drops straight to the smaller fit when that is lower, otherwise steps down
                    // by one, since a shorter chunk also has a shorter list to re-estimate.
                    boardsPerPage = Math.Max(1, Math.Min(fit, boardsPerPage - 1));
                }

                var chunk = remaining.Skip(i).Take(boardsPerPage).ToList();
                double diagramScale = ComputePageDiagramScale(chunk);
                // BoardStartNumber is 1-based within the bracket and BracketBoardCount is the
                // bracket total; the header builds "boards x–y of n" from them.
                pages.Add(new SolidBoardPrintPage
                {
                    Bracket = bracket,
                    Boards = chunk,
                    DiagramScale = diagramScale,
                    BoardStartNumber = i + 1,
                    BracketBoardCount = remaining.Count
                });
                // Advances by the chunk size, so no board is repeated or skipped.
                i += boardsPerPage;
            }
        }

        return pages;
    }

    /// <summary>
    /// The one scale for every diagram on a page of these boards, sized by the first board, after
    /// the header reserve and the boards' part lists.
    /// </summary>
    internal static double ComputePageDiagramScale(IReadOnlyList<MainViewModel.SolidBoardLayoutViewModel> chunk)
    {
        double innerW = InToPx(PageWidthInches - MarginInches * 2);
        double innerH = InToPx(PageHeightInches - MarginInches * 2);
        double boardAreaH = Math.Max(InToPx(2.0), innerH - InToPx(HeaderReserveInches));
        int boardsPerPage = chunk.Count;
        double chunkListH = EstimateCombinedListHeight(chunk) + InToPx(PartListGapInches);
        // Keeps at least 1.4 inches (134.4) for the diagrams, whatever the part-list estimate.
        double rowsSpace = Math.Max(InToPx(1.4), boardAreaH - chunkListH);
        // Splits that space evenly after one label and one gap per board; e.g. 3 boards in 500
        // gives (500 - 66) / 3 ≈ 144.7 per diagram.
        double diagramMaxH = (rowsSpace - boardsPerPage * (BoardLabelHeightPx + BoardRowGapPx)) / Math.Max(1, boardsPerPage);
        // Needs a non-empty chunk; the first board's size stands for the whole page, as in
        // BuildBoardPageBody.
        return ComputeBoardScale(chunk[0].SourceBoardLengthInches, chunk[0].SourceBoardWidthInches, innerW, diagramMaxH);
    }

    /// <summary>
    /// Counts how many full-width diagrams, each with label and gap, fit in availH; returns 1 on
    /// any non-positive input and never more than boardsRemaining.
    /// </summary>
    private static int ComputeBoardsPerPage(double boardLengthIn, double boardWidthIn, double diagramW, double availH, int boardsRemaining)
    {
        if (boardLengthIn <= 0 || boardWidthIn <= 0 || diagramW <= 0 || availH <= 0)
            return 1;

        var m = GetTightCanvasMetrics(boardLengthIn, boardWidthIn);
        double scaleW = diagramW / m.CanvasW;
        double minStrip = InToPx(MinBoardStripHeightInches);
        // Narrow boards count at the minimum strip height, so fewer fit than their width-scaled
        // height alone would allow.
        double drawnStripH = Math.Max(minStrip, m.CanvasH * scaleW);
        double perBoardH = BoardLabelHeightPx + drawnStripH + BoardRowGapPx;
        // Adding one gap to availH lets the last board go without a trailing gap: n boards need n
        // x perBoard minus one gap.
        int count = (int)Math.Floor((availH + BoardRowGapPx) / perBoardH);
        return Math.Min(Math.Max(1, count), boardsRemaining);
    }

    /// <summary>
    /// Returns units per canvas inch: the largest scale within both maxW and maxH, or 1 for
    /// degenerate sizes.
    /// </summary>
    private static double ComputeBoardScale(double boardLengthIn, double boardWidthIn, double maxW, double maxH)
    {
        var m = GetTightCanvasMetrics(boardLengthIn, boardWidthIn);
        if (m.CanvasW <= 0 || m.CanvasH <= 0 || maxW <= 0 || maxH <= 0)
            return 1;

        double scaleW = maxW / m.CanvasW;
        double scaleH = maxH / m.CanvasH;
        double scale = Math.Min(scaleW, scaleH);

        double drawnStripH = m.CanvasH * scale;
        double minStrip = InToPx(MinBoardStripHeightInches);
        // Raising to the minimum strip may exceed maxH; it is applied only while the wider drawing
        // stays within maxW.
        if (drawnStripH < minStrip && m.CanvasH > 0)
        {
            double scaleMin = minStrip / m.CanvasH;
            if (m.CanvasW * scaleMin <= maxW)
                scale = Math.Max(scale, scaleMin);
        }

        return scale;
    }

    /// <summary>
    /// Canvas size in inches: the board, clamped to at least 0.1 inch each way, plus BoardPadInches
    /// on every side. E.g. 96 x 8 gives 96.24 x 8.24, with length running horizontally.
    /// </summary>
    private static (double CanvasW, double CanvasH, double Pad, double BoardL, double BoardW) GetTightCanvasMetrics(
        double boardLengthIn, double boardWidthIn)
    {
        double pad = BoardPadInches;
        double bl = Math.Max(0.1, boardLengthIn);
        double bw = Math.Max(0.1, boardWidthIn);
        return (bl + pad * 2.0, bw + pad * 2.0, pad, bl, bw);
    }

    private static FrameworkElement BuildPageHeader(SolidBoardPrintPage page, string header, string meta)
    {
        // Number of the last board shown; e.g. start 7 with 6 boards gives 12.
        int last = page.BoardStartNumber + page.Boards.Count - 1;
        string boardRange = page.Boards.Count == 1
            ? page.Boards[0].Label
            : $"{page.Bracket.Name}  ·  boards {page.BoardStartNumber}–{last} of {page.BracketBoardCount}";
        // Only split brackets get a note: the first page says "continued next page", and every
        // later page, the last included, says "continued".
        if (page.Boards.Count < page.BracketBoardCount)
            boardRange += page.BoardStartNumber == 1 ? "  ·  continued next page" : "  ·  continued";

        // Board size comes from the first board on the page and yield from the bracket's
        // EfficiencyPercent.
        return BuildHeaderLines(header, meta, $"{boardRange}  ·  {FormatBracketDetail(page.Bracket, page.Boards[0])}");
    }

    /// <summary>
    /// The job header and meta lines (left out when blank), then the bold line that says what the
    /// page holds.
    /// </summary>
    internal static FrameworkElement BuildHeaderLines(string header, string meta, string detail)
    {
        var stack = new StackPanel();
        if (!string.IsNullOrWhiteSpace(header))
        {
            stack.Children.Add(new TextBlock
            {
                Text = header,
                FontSize = 12,
                FontWeight = FontWeights.SemiBold,
                TextWrapping = TextWrapping.Wrap
            });
        }

        if (!string.IsNullOrWhiteSpace(meta))
        {
            stack.Children.Add(new TextBlock
            {
                Text = meta,
                FontSize = 9.5,
                Foreground = new SolidColorBrush(Color.FromRgb(0x55, 0x55, 0x55)),
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0, 1, 0, 0)
            });
        }

        // The detail line is always added, even when header and meta are both blank.
        stack.Children.Add(new TextBlock
        {
            Text = detail,
            FontSize = 10.5,
            FontWeight = FontWeights.SemiBold,
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(0, 4, 0, 0)
        });

        return stack;
    }

    /// <summary>
    /// Needs at least one board and the scale from ComputePageDiagramScale; diagrams go in the star
    /// row, and the part list in the auto row beneath.
    /// </summary>
    internal static Grid BuildBoardPageBody(
        IReadOnlyList<MainViewModel.SolidBoardLayoutViewModel> boards,
        double scale)
    {
        var grid = new Grid
        {
            Margin = new Thickness(0, 4, 0, 0)
        };
        grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
        grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

        var diagrams = new StackPanel();
        // Every diagram on the page uses the first board's canvas size, so all viewboxes come out
        // the same size.
        var metrics = GetTightCanvasMetrics(boards[0].SourceBoardLengthInches, boards[0].SourceBoardWidthInches);
        foreach (var board in boards)
        {
            // The first label gets no top margin, so the first diagram starts right under the
            // header.
            diagrams.Children.Add(new TextBlock
            {
                Text = board.Label,
                FontSize = 10,
                FontWeight = FontWeights.SemiBold,
                Margin = new Thickness(0, diagrams.Children.Count == 0 ? 0 : 4, 0, 2)
            });
            diagrams.Children.Add(BuildBoardViewbox(board, metrics, scale));
            // A BoardRowGapPx spacer follows each board, the last one included.
            diagrams.Children.Add(new Border { Height = BoardRowGapPx });
        }
        Grid.SetRow(diagrams, 0);
        grid.Children.Add(diagrams);

        var partFooter = BuildCombinedPartListPanel(boards);
        // This gap is the PartListGapInches that the packing math subtracts, so the layout stays
        // in line with the estimate.
        partFooter.Margin = new Thickness(0, InToPx(PartListGapInches), 0, 0);
        Grid.SetRow(partFooter, 1);
        grid.Children.Add(partFooter);

        return grid;
    }

    private static Viewbox BuildBoardViewbox(MainViewModel.SolidBoardLayoutViewModel board, (double CanvasW, double CanvasH, double Pad, double BoardL, double BoardW) metrics, double scale)
    {
        var diagram = BuildBoardDiagram(board, metrics);
        // The box keeps the canvas's aspect ratio, so Uniform stretch fills it exactly and scales
        // the inch-based diagram by scale.
        double w = metrics.CanvasW * scale;
        double h = metrics.CanvasH * scale;
        return new Viewbox
        {
            Stretch = Stretch.Uniform,
            Width = w,
            Height = h,
            Child = diagram,
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Top
        };
    }

    private static string FormatBracketDetail(MainViewModel.SolidBracketLayoutViewModel bracket, MainViewModel.SolidBoardLayoutViewModel board)
    {
        // "0.###" drops trailing zeros, so 7.250 prints as 7.25 and 96 as 96.
        string boardSize = $"{board.SourceBoardWidthInches:0.###}\" wide x {board.SourceBoardLengthInches:0.###}\" long";
        return $"{boardSize}  ·  yield {bracket.EfficiencyPercent:0.0}%";
    }

    /// <summary>
    /// Columns for one board's list: 3 up to 15 parts, 4 up to 36, 5 above. Both the estimate and
    /// the drawn grid use this, so they agree.
    /// </summary>
    private static int PartListColumnCount(int partCount)
    {
        if (partCount <= 15)
            return 3;
        if (partCount <= 36)
            return 4;
        return 5;
    }

    /// <summary>
    /// 11 up to 36 parts and 10 beyond; the two lower bands return the same value.
    /// </summary>
    private static double PartListFontSize(int partCount)
    {
        if (partCount <= 15)
            return 11;
        if (partCount <= 36)
            return 11;
        return 10;
    }

    /// <summary>
    /// Line height per list row, used both when drawing and when estimating list height.
    /// </summary>
    private static double PartListRowHeight(int partCount)
    {
        if (partCount <= 15)
            return 16.5;
        if (partCount <= 36)
            return 16.5;
        return 15;
    }

    private static double EstimateCombinedListHeight(IReadOnlyList<MainViewModel.SolidBoardLayoutViewModel> boards)
    {
        // 22 covers the "Part lists" title row, and each board adds one label plus its rows. E.g.
        // 10 parts: 3 columns, 4 rows, 16 + 4 x 16.5 = 82, total 104.
        double h = 22;
        foreach (var board in boards)
        {
            // A board with no parts still counts one row, as BuildPartListColumns always makes at
            // least one.
            int n = Math.Max(board.Parts.Count, 1);
            int cols = PartListColumnCount(n);
            int rows = Math.Max(1, (int)Math.Ceiling(n / (double)cols));
            h += BoardLabelHeightPx + rows * PartListRowHeight(n);
        }
        return h;
    }

    /// <summary>
    /// Draws what EstimateCombinedListHeight approximates; fonts, margins or rows changed here
    /// without changing the estimate make the packing overfill or underfill pages.
    /// </summary>
    private static Border BuildCombinedPartListPanel(IReadOnlyList<MainViewModel.SolidBoardLayoutViewModel> boards)
    {
        var stack = new StackPanel();
        stack.Children.Add(new TextBlock
        {
            Text = "Part lists  ·  #  name  cut size",
            FontWeight = FontWeights.SemiBold,
            FontSize = 11,
            Margin = new Thickness(0, 0, 0, 2)
        });

        foreach (var board in boards)
        {
            stack.Children.Add(new TextBlock
            {
                Text = board.Label,
                FontWeight = FontWeights.SemiBold,
                FontSize = 10.5,
                Margin = new Thickness(0, 3, 0, 1)
            });
            stack.Children.Add(BuildPartListColumns(board.Parts.ToList()));
        }

        // The top rule separates the lists from the diagrams above.
        return new Border
        {
            BorderBrush = new SolidColorBrush(Color.FromRgb(0xCC, 0xCC, 0xCC)),
            BorderThickness = new Thickness(0, 1, 0, 0),
            Padding = new Thickness(0, 4, 0, 0),
            Child = stack
        };
    }

    private static Grid BuildPartListColumns(IReadOnlyList<MainViewModel.PartLayoutViewModel> parts)
    {
        // Sorted by PrintIndex so the numbers read in order down the columns.
        var ordered = parts.OrderBy(p => p.PrintIndex).ToList();
        int cols = PartListColumnCount(ordered.Count);
        int rows = Math.Max(1, (int)Math.Ceiling(Math.Max(ordered.Count, 1) / (double)cols));

        var grid = new Grid();
        for (int c = 0; c < cols; c++)
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        for (int r = 0; r < rows; r++)
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

        for (int index = 0; index < ordered.Count; index++)
        {
            var part = ordered[index];
            // Falls back to the raw Id when the derived base name is blank.
            string baseName = PartLabelPrintService.BaseNameFromPartId(part.Id);
            if (string.IsNullOrWhiteSpace(baseName))
                baseName = part.Id;

            var tb = new TextBlock
            {
                Text = $"{part.PrintIndex}. {baseName}  {part.DisplaySizeLabel}",
                FontSize = PartListFontSize(ordered.Count),
                LineHeight = PartListRowHeight(ordered.Count),
                TextWrapping = TextWrapping.NoWrap,
                TextTrimming = TextTrimming.CharacterEllipsis,
                Margin = new Thickness(0, 0, 6, 0)
            };
            // Fills column by column: with 10 parts in 3 columns of 4 rows, indexes 0–3 go down
            // column 0, 4–7 column 1 and 8–9 column 2.
            Grid.SetColumn(tb, index / rows);
            Grid.SetRow(tb, index % rows);
            grid.Children.Add(tb);
        }

        return grid;
    }

    private static FrameworkElement BuildBoardDiagram(MainViewModel.SolidBoardLayoutViewModel board, (double CanvasW, double CanvasH, double Pad, double BoardL, double BoardW) metrics)
    {
        // A separate view model in canvas inches, so the board's own layout fields are left
        // unchanged by printing.
        var printCanvas = new MainViewModel.SolidBoardLayoutViewModel
        {
            PrintCanvasWidth = metrics.CanvasW,
            PrintCanvasHeight = metrics.CanvasH,
            BoardOriginX = metrics.Pad,
            BoardOriginY = metrics.Pad,
            BoardRenderWidth = metrics.BoardL,
            BoardRenderHeight = metrics.BoardW
        };

        // Shifts every part so the board's origin lands at Pad; e.g. an origin of 0.5 with a 0.12
        // pad moves the parts by -0.38.
        double dx = metrics.Pad - board.BoardOriginX;
        double dy = metrics.Pad - board.BoardOriginY;

        foreach (var part in board.Parts)
        {
            printCanvas.Parts.Add(new MainViewModel.PartLayoutViewModel
            {
                PrintIndex = part.PrintIndex,
                Id = part.Id,
                DisplaySizeLabel = part.DisplaySizeLabel,
                PrintX = part.PrintX + dx,
                PrintY = part.PrintY + dy,
                PrintWidth = part.PrintWidth,
                PrintHeight = part.PrintHeight
            });
        }

        var host = new ContentControl
        {
            Content = printCanvas,
            ContentTemplate = PrintCanvasTemplate,
            HorizontalAlignment = HorizontalAlignment.Left,
            VerticalAlignment = VerticalAlignment.Top
        };
        // A manual layout pass at canvas size expands and sizes the template before the element is
        // placed on a page that is not yet displayed.
        host.Measure(new Size(metrics.CanvasW, metrics.CanvasH));
        host.Arrange(new Rect(0, 0, metrics.CanvasW, metrics.CanvasH));
        host.UpdateLayout();
        return host;
    }

    /// <summary>
    /// E.g. the 0.35 inch margin becomes 33.6.
    /// </summary>
    internal static double InToPx(double inches) => inches * Dpi;

    /// <summary>
    /// One printed page: a run of consecutive boards from one bracket plus the scale shared by
    /// their diagrams.
    /// </summary>
    private sealed class SolidBoardPrintPage
    {
        public required MainViewModel.SolidBracketLayoutViewModel Bracket { get; init; }
        public required IReadOnlyList<MainViewModel.SolidBoardLayoutViewModel> Boards { get; init; }
        public required double DiagramScale { get; init; }
        public required int BoardStartNumber { get; init; }
        public required int BracketBoardCount { get; init; }
    }
}
