/*
 * Builds and prints a single landscape page for one builder tab: a summary of job fields and
 * layout lines, an optional snapshot of an on-screen diagram, and an optional disclaimer. Print
 * drives the flow: it picks a queue, shows the dialog, reads the printable area, captures the
 * diagram element as a bitmap, then hands everything to BuildFixedDocument. BuildFixedDocument
 * measures the summary first and rebuilds it in a compact style when it would take too much of the
 * page. The diagram then gets whatever height is left and only ever shrinks to fit.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using QuareTro.Builder.Core;

namespace QuareTro.Builder;

public static class TabPrintService
{
    /// <summary>
    /// Margin on every side in WPF units (96 per inch), so 36 is three eighths of an inch.
    /// </summary>
    private const double PageMargin = 36;
    /// <summary>
    /// Lower bound for the diagram row, so a tall summary cannot squeeze the diagram to nothing.
    /// </summary>
    private const double MinDiagramHeight = 96;

    /// <summary>
    /// Shows the print dialog and prints nothing if the user cancels; preferPdfQueue only
    /// preselects a queue, and the user can still change it.
    /// </summary>
    public static void Print(
        TabViewReport report,
        UIElement? diagramElement,
        Window? owner,
        bool preferPdfQueue)
    {
        var dialog = new PrintDialog();
        if (preferPdfQueue)
            TrySelectPdfQueue(dialog);

        // Landscape is set before the dialog so it appears as the default, and again afterwards so
        // the ticket sent with the job is landscape even if the user switched printer or
        // orientation.
        TrySetLandscape(dialog);
        if (dialog.ShowDialog() != true)
            return;

        TrySetLandscape(dialog);

        // Read only after the dialog closes, so the sizes belong to the printer the user finally
        // chose.
        var imageableWidth = dialog.PrintableAreaWidth;
        var imageableHeight = dialog.PrintableAreaHeight;
        if (imageableWidth <= 0 || imageableHeight <= 0)
        {
            // Fallback when the driver reports no area: 1056 by 816 units, an 11 by 8.5 inch
            // landscape page at 96 units per inch.
            imageableWidth = 11 * 96.0;
            imageableHeight = 8.5 * 96.0;
        }

        BitmapSource? diagramSource = null;
        // The capture may still yield null (too large or failed); the page then prints without a
        // diagram.
        if (diagramElement != null)
            diagramSource = CaptureElement(diagramElement);

        var fixedDoc = BuildFixedDocument(report, diagramSource, imageableWidth, imageableHeight);
        dialog.PrintDocument(fixedDoc.DocumentPaginator, $"QuareTro Builder — {report.TabTitle}");
    }

    /// <summary>
    /// Any failure to set orientation is ignored and the printer's default orientation stays.
    /// </summary>
    private static void TrySetLandscape(PrintDialog dialog)
    {
        try
        {
            dialog.PrintTicket.PageOrientation = System.Printing.PageOrientation.Landscape;
        }
        catch
        {
        }
    }

    /// <summary>
    /// Selects the first local queue whose name contains "PDF" or "XPS", ignoring case; any error
    /// leaves the dialog's own queue in place.
    /// </summary>
    private static bool TrySelectPdfQueue(PrintDialog dialog)
    {
        try
        {
            using var server = new System.Printing.LocalPrintServer();
            using var queues = server.GetPrintQueues();
            foreach (var queue in queues)
            {
                var name = queue.Name;
                if (name.Contains("PDF", StringComparison.OrdinalIgnoreCase)
                    || name.Contains("XPS", StringComparison.OrdinalIgnoreCase))
                {
                    // The matching queue is not disposed because the dialog keeps using it.
                    dialog.PrintQueue = queue;
                    return true;
                }

                // Queues that don't match are disposed as the loop passes them.
                queue.Dispose();
            }
        }
        catch
        {
            // Fall back to the user-selected queue in the dialog.
        }

        return false;
    }

    /// <summary>
    /// Builds a one-page document in three grid rows: summary (auto height), diagram (takes the
    /// rest, at least MinDiagramHeight), disclaimer (auto height). Content sizes never drop below
    /// 200 units; for example, a 1056 by 816 page gives 984 by 744.
    /// </summary>
    public static FixedDocument BuildFixedDocument(
        TabViewReport report,
        BitmapSource? diagramSource,
        double pageWidth,
        double pageHeight)
    {
        var contentWidth = Math.Max(200, pageWidth - 2 * PageMargin);
        var contentHeight = Math.Max(200, pageHeight - 2 * PageMargin);

        var fixedPage = new FixedPage
        {
            Width = pageWidth,
            Height = pageHeight,
            Background = Brushes.White,
        };

        var pageGrid = new Grid
        {
            Width = contentWidth,
            Height = contentHeight,
            Margin = new Thickness(PageMargin),
        };
        pageGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        pageGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star), MinHeight = MinDiagramHeight });
        pageGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

        var summaryPanel = BuildSummaryPanel(report, contentWidth, compact: false);
        // Measured with unlimited height so DesiredSize shows how tall the summary really wants to
        // be.
        summaryPanel.Measure(new Size(contentWidth, double.PositiveInfinity));
        // With 744 units of content height the limit is about 327; a taller summary is rebuilt
        // with smaller fonts and gaps, and the compact version is kept even if it is still too
        // tall.
        if (summaryPanel.DesiredSize.Height > contentHeight * 0.44)
        {
            summaryPanel = BuildSummaryPanel(report, contentWidth, compact: true);
            summaryPanel.Measure(new Size(contentWidth, double.PositiveInfinity));
        }

        var summaryDesiredHeight = summaryPanel.DesiredSize.Height;

        pageGrid.Children.Add(summaryPanel);
        // Children[^1] is the element just added; the same pattern places the placeholder and the
        // disclaimer.
        Grid.SetRow(pageGrid.Children[^1], 0);

        if (diagramSource != null)
        {
            var diagramGrid = new Grid();
            diagramGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            diagramGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            var diagramLabel = new TextBlock
            {
                Text = "Diagram",
                FontWeight = FontWeights.SemiBold,
                FontSize = 10.5,
                Margin = new Thickness(0, 2, 0, 2),
            };
            diagramGrid.Children.Add(diagramLabel);

            // The bitmap is pre-scaled only to the content width; the DownOnly Viewbox then
            // shrinks it further to the star row's height and never enlarges it.
            var fit = FitBitmap(diagramSource, contentWidth, double.PositiveInfinity);
            var viewbox = new Viewbox
            {
                Stretch = Stretch.Uniform,
                StretchDirection = StretchDirection.DownOnly,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Top,
                Margin = new Thickness(0, 0, 0, 2),
                Child = new Image
                {
                    Source = fit.Source,
                    Width = fit.Width,
                    Height = fit.Height,
                    Stretch = Stretch.None,
                },
            };
            Grid.SetRow(viewbox, 1);
            diagramGrid.Children.Add(viewbox);
            pageGrid.Children.Add(diagramGrid);
            Grid.SetRow(diagramGrid, 1);
        }
        else
        {
            // An empty border keeps the star row in use, so the disclaimer stays pinned to the
            // bottom row when there is no diagram.
            var placeholder = new Border();
            pageGrid.Children.Add(placeholder);
            Grid.SetRow(pageGrid.Children[^1], 1);
        }

        if (!string.IsNullOrWhiteSpace(report.Disclaimer))
        {
            // Uses the height of the summary actually kept, possibly the compact one. At 744 units
            // the threshold is about 283, above which the disclaimer uses smaller text and
            // spacing.
            var pageIsTight = summaryDesiredHeight > contentHeight * 0.38;
            var disclaimer = new TextBlock
            {
                Text = report.Disclaimer,
                FontSize = pageIsTight ? 9 : 10,
                Foreground = new SolidColorBrush(Color.FromRgb(68, 68, 68)),
                TextWrapping = TextWrapping.Wrap,
                Width = contentWidth,
                LineHeight = pageIsTight ? 12 : 13,
                Margin = new Thickness(0, pageIsTight ? 4 : 6, 0, 0),
            };
            pageGrid.Children.Add(disclaimer);
            Grid.SetRow(pageGrid.Children[^1], 2);
        }

        fixedPage.Children.Add(pageGrid);

        var fixedDocument = new FixedDocument();
        var pageContent = new PageContent();
        ((System.Windows.Markup.IAddChild)pageContent).AddChild(fixedPage);
        fixedDocument.Pages.Add(pageContent);
        return fixedDocument;
    }

    /// <summary>
    /// Only production job sheets get the side-by-side job and layout columns.
    /// </summary>
    private static bool UseTwoColumnSummary(TabViewReport report)
    {
        return report.Tab == BuilderTabKind.ProductionJobSheet;
    }

    /// <summary>
    /// Builds the title, the tab title, the job fields and the layout lines; compact only reduces
    /// font sizes and gaps, and the content is the same.
    /// </summary>
    private static FrameworkElement BuildSummaryPanel(
        TabViewReport report,
        double contentWidth,
        bool compact)
    {
        var titleSize = compact ? 14.0 : 16.0;
        var introSize = compact ? 11.0 : 12.0;
        var jobLabelSize = compact ? 9.0 : 10.0;
        var sectionSize = compact ? 10.0 : 10.5;
        var detailSize = compact ? 9.0 : 10.0;
        var countSize = compact ? 11.0 : 12.0;
        var titleGap = compact ? 4.0 : 6.0;

        var useTwoColumnSummary = UseTwoColumnSummary(report);
        var stack = new StackPanel { Width = contentWidth };

        stack.Children.Add(new TextBlock
        {
            Text = "QuareTro Builder",
            FontSize = titleSize,
            FontWeight = FontWeights.SemiBold,
            Margin = new Thickness(0, 0, 0, compact ? 0 : 1),
        });

        stack.Children.Add(new TextBlock
        {
            Text = report.TabTitle,
            FontSize = introSize,
            Foreground = Brushes.DimGray,
            Margin = new Thickness(0, 0, 0, titleGap),
        });

        if (useTwoColumnSummary)
        {
            var gap = 14.0;
            // Each column gets half the width minus the gap, at least 160; for 984 units that is
            // 485.
            var columnWidth = Math.Max(160, (contentWidth - gap) / 2);

            var twoColumn = new Grid { Margin = new Thickness(0, 0, 0, titleGap) };
            twoColumn.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            twoColumn.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(gap) });
            twoColumn.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            var jobColumn = new StackPanel { Width = columnWidth };
            jobColumn.Children.Add(new TextBlock
            {
                Text = "Job details",
                FontWeight = FontWeights.SemiBold,
                FontSize = sectionSize,
                Margin = new Thickness(0, 0, 0, compact ? 1 : 2),
            });
            jobColumn.Children.Add(BuildJobGrid(report, columnWidth, compact, jobLabelSize));

            var layoutColumn = BuildLayoutSection(report, columnWidth, compact, sectionSize, detailSize, countSize);
            twoColumn.Children.Add(jobColumn);
            Grid.SetColumn(jobColumn, 0);
            twoColumn.Children.Add(layoutColumn);
            // Column 1 is the fixed 14-unit gap, so the layout section goes in column 2.
            Grid.SetColumn(layoutColumn, 2);
            stack.Children.Add(twoColumn);
        }
        else
        {
            stack.Children.Add(BuildJobGrid(report, contentWidth, compact, jobLabelSize));
            stack.Children.Add(BuildLayoutSection(report, contentWidth, compact, sectionSize, detailSize, countSize));
        }

        return stack;
    }

    private static Grid BuildJobGrid(
        TabViewReport report,
        double columnWidth,
        bool compact,
        double jobFont)
    {
        // Label column is 88 in compact mode or when the column is narrower than 260, otherwise
        // 108; a 485-wide column leaves 377 units for values.
        var labelWidth = compact ? 88.0 : columnWidth < 260 ? 88.0 : 108.0;
        var jobGrid = new Grid
        {
            Width = columnWidth,
            Margin = new Thickness(0, 0, 0, compact ? 0 : 6),
        };
        jobGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(labelWidth) });
        jobGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

        var row = 0;
        // One auto-height row per field, in the order PrintFields yields them; no fields gives an
        // empty grid.
        foreach (var (label, value) in report.Job.PrintFields())
        {
            jobGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // The Notes row gets a little extra space below it.
            var isNotes = label.Equals("Notes", StringComparison.OrdinalIgnoreCase);
            jobGrid.Children.Add(MakeLabel(label, row, jobFont));
            jobGrid.Children.Add(MakeValue(value, row, isNotes, columnWidth - labelWidth, jobFont));
            row++;
        }

        return jobGrid;
    }

    private static StackPanel BuildLayoutSection(
        TabViewReport report,
        double columnWidth,
        bool compact,
        double sectionFont,
        double detailFont,
        double countFont)
    {
        var panel = new StackPanel { Width = columnWidth };

        panel.Children.Add(new TextBlock
        {
            Text = "Layout for this view",
            FontWeight = FontWeights.SemiBold,
            FontSize = sectionFont,
            Margin = new Thickness(0, 0, 0, compact ? 1 : 2),
        });

        foreach (var detail in report.ViewDetailLines)
        {
            panel.Children.Add(new TextBlock
            {
                Text = detail,
                FontSize = detailFont,
                TextWrapping = TextWrapping.Wrap,
                Margin = new Thickness(0, 0, 0, compact ? 0 : 1),
            });
        }

        panel.Children.Add(new TextBlock
        {
            Text = report.SheetCountLine,
            FontSize = countFont,
            FontWeight = FontWeights.SemiBold,
            Margin = new Thickness(0, compact ? 2 : 4, 0, compact ? 0 : 1),
        });

        if (!string.IsNullOrWhiteSpace(report.OrderLine))
        {
            // Each line of the order text becomes its own block; blank lines are dropped and the
            // rest are trimmed, so "A\r\n\r\nB " gives "A" and "B".
            var parts = report.OrderLine.Split(['\r', '\n'], StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
            foreach (var part in parts)
            {
                panel.Children.Add(new TextBlock
                {
                    Text = part,
                    Foreground = new SolidColorBrush(Color.FromRgb(0x1A, 0x4D, 0x7A)),
                    FontWeight = FontWeights.SemiBold,
                    FontSize = detailFont,
                    TextWrapping = TextWrapping.Wrap,
                    Margin = new Thickness(0, 0, 0, compact ? 0 : 1),
                });
            }
        }

        return panel;
    }

    private static TextBlock MakeLabel(string text, int row, double fontSize)
    {
        var label = new TextBlock
        {
            Text = text,
            FontWeight = FontWeights.SemiBold,
            FontSize = fontSize,
            Margin = new Thickness(0, 1, 6, 1),
        };
        Grid.SetRow(label, row);
        Grid.SetColumn(label, 0);
        return label;
    }

    /// <summary>
    /// MaxWidth is the value column's width, so long text wraps instead of spreading past the page.
    /// </summary>
    private static TextBlock MakeValue(
        string text,
        int row,
        bool isNotes,
        double maxWidth,
        double fontSize)
    {
        var value = new TextBlock
        {
            Text = text,
            FontSize = fontSize,
            TextWrapping = TextWrapping.Wrap,
            MaxWidth = maxWidth,
            Margin = new Thickness(0, 1, 0, isNotes ? 2 : 1),
        };
        Grid.SetRow(value, row);
        Grid.SetColumn(value, 1);
        return value;
    }

    /// <summary>
    /// Returns the bitmap and its display size scaled to fit maxW (and maxH unless unlimited),
    /// never enlarged. When the scale is 0.999 or more, the source is reused with no resampling.
    /// </summary>
    private static (BitmapSource Source, double Width, double Height) FitBitmap(
        BitmapSource source,
        double maxW,
        double maxH)
    {
        if (source.Width <= 0 || source.Height <= 0)
            return (source, maxW, maxH);

        bool unlimitedHeight = maxH == double.PositiveInfinity || maxH == double.MaxValue;
        double scale = unlimitedHeight
            ? maxW / source.Width
            : Math.Min(maxW / source.Width, maxH / source.Height);
        // A 1200-wide source in 984 units scales by 0.82; an 800-wide source would scale by 1.23,
        // which is capped at 1 and keeps its own size.
        if (scale > 1d)
            scale = 1d;

        var w = source.Width * scale;
        var h = source.Height * scale;
        if (scale >= 0.999)
            return (source, w, h);

        // Rendered at 96 dpi, so pixels equal units; sizes round up and are at least one pixel.
        var pixelW = Math.Max(1, (int)Math.Ceiling(w));
        var pixelH = Math.Max(1, (int)Math.Ceiling(h));
        var drawing = new DrawingVisual();
        using (var ctx = drawing.RenderOpen())
        {
            ctx.DrawImage(source, new Rect(0, 0, w, h));
        }

        var resized = new RenderTargetBitmap(
            pixelW,
            pixelH,
            96,
            96,
            PixelFormats.Pbgra32);
        resized.Render(drawing);
        // Frozen so the bitmap can be shared and no longer changes.
        resized.Freeze();
        return (resized, w, h);
    }

    /// <summary>
    /// Renders the live element into a 96 dpi bitmap at its own natural size. It returns null when
    /// either side exceeds 4000 pixels or anything throws.
    /// </summary>
    private static BitmapSource? CaptureElement(UIElement element)
    {
        try
        {
            // Laying out with unlimited space gives the element's full natural size, not its
            // clipped on-screen size.
            element.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            element.Arrange(new Rect(element.DesiredSize));

            // Truncated to whole pixels, at least 1, so an empty element still yields a 1 by 1
            // bitmap.
            var width = (int)Math.Max(1, element.RenderSize.Width);
            var height = (int)Math.Max(1, element.RenderSize.Height);
            if (width > 4000 || height > 4000)
                return null;

            var bitmap = new RenderTargetBitmap(
                width,
                height,
                96,
                96,
                PixelFormats.Pbgra32);
            bitmap.Render(element);
            bitmap.Freeze();
            return bitmap;
        }
        catch
        {
            return null;
        }
        finally
        {
            // The parent lays the live element out again at its on-screen size and place.
            if (VisualTreeHelper.GetParent(element) is UIElement parent)
            {
                parent.InvalidateMeasure();
                parent.InvalidateArrange();
            }
        }
    }
}
