/*
 * Renders a solid-panel glue-up plan as text summaries and a scaled canvas diagram. The Plan and
 * UseMetricDisplay dependency properties share one change callback, so setting either one triggers
 * a full Redraw. Redraw clears the canvas, fills the explanation, shopping-list and legend text
 * blocks, then stacks up to eight glue-up blanks downward using a running vertical cursor. Each
 * blank is built from the stick face, panels, glue-joint lines, crosscut reserves, the unused tail
 * and a caption. The canvas size is set last from that cursor. DrawStockFace and AddGlueJointLine
 * add their shapes to the same canvas that Redraw has just cleared.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using static QuareTro.Core.SolidPanelGlueUpPlanner;
using MessageBox = System.Windows.MessageBox;

namespace QuareTro.Wpf.Controls;

public partial class SolidPanelGlueUpView : System.Windows.Controls.UserControl
{
    /// <summary>
    /// WPF runs the callback only when the stored value changes. Edits made inside the same plan
    /// instance are not drawn until a different instance is assigned.
    /// </summary>
    public static readonly DependencyProperty PlanProperty = DependencyProperty.Register(
        nameof(Plan),
        typeof(SolidPanelGlueUpPlan),
        typeof(SolidPanelGlueUpView),
        new PropertyMetadata(null, OnPlanChanged));

    /// <summary>
    /// The default of false means inch labels and inch scale. This property shares OnPlanChanged,
    /// so toggling units re-renders everything.
    /// </summary>
    public static readonly DependencyProperty UseMetricDisplayProperty = DependencyProperty.Register(
        nameof(UseMetricDisplay),
        typeof(bool),
        typeof(SolidPanelGlueUpView),
        new PropertyMetadata(false, OnPlanChanged));

    public SolidPanelGlueUpPlan? Plan
    {
        get => (SolidPanelGlueUpPlan?)GetValue(PlanProperty);
        set => SetValue(PlanProperty, value);
    }

    public bool UseMetricDisplay
    {
        get => (bool)GetValue(UseMetricDisplayProperty);
        set => SetValue(UseMetricDisplayProperty, value);
    }

    public SolidPanelGlueUpView()
    {
        // Creates the XAML-named elements (diagramCanvas and the text blocks) that Redraw writes
        // to, so it must run before any redraw.
        InitializeComponent();
    }

    private static void OnPlanChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        ((SolidPanelGlueUpView)d).Redraw();
    }

    private void Redraw()
    {
        // Clearing first makes each redraw start from an empty canvas; without it, shapes from
        // earlier plans would pile up.
        diagramCanvas.Children.Clear();

        var plan = Plan;
        // With no plan or no panel rows, every text is blanked, the headers are collapsed and the
        // canvas is sized to zero.
        if (plan == null || plan.PanelSummaries.Count == 0)
        {
            explainText.Text = string.Empty;
            shoppingListText.Text = string.Empty;
            legendText.Text = string.Empty;
            blanksHeaderText.Visibility = Visibility.Collapsed;
            legendText.Visibility = Visibility.Collapsed;
            diagramCanvas.Width = 0;
            diagramCanvas.Height = 0;
            return;
        }

        // Only the unit label changes here. All plan numbers are printed as stored, with no
        // conversion.
        var lenUnit = UseMetricDisplay ? "mm" : "\"";
        var hasPhysicalBlanks = plan.GlueUpBlanks.Count > 0;

        // The 0.## format drops trailing zeros, so a face width of 5.50 and a length of 96 print
        // as 5.5" and 96".
        explainText.Text = !hasPhysicalBlanks
            ? $"{plan.NominalFaceWidth:0.##}{lenUnit} × {plan.NominalStickLength:0.##}{lenUnit} stock as drawn above. " +
              $"{plan.TotalBoards} board(s) in that width hold the panel / blank parts."
            : $"{plan.NominalFaceWidth:0.##}{lenUnit} stock  ·  net rip ~{plan.StripNetWidth:0.##}{lenUnit}  ·  " +
              $"~{plan.NominalStickLength:0.##}{lenUnit} sticks.";

        var shopping = new System.Text.StringBuilder();
        shopping.AppendLine(!hasPhysicalBlanks ? "PANEL STOCK IN THE LAYOUT ABOVE" : "PANEL STOCK TO BUY");
        // Metric area is boards × face width × length in mm², divided by 1,000,000 to give m². For
        // example, 10 × 140 × 2400 = 3,360,000 gives 3.36 m². Imperial output uses the plan's
        // board feet instead.
        var totalVolumeText = UseMetricDisplay
            ? $"{plan.TotalBoards * plan.NominalFaceWidth * plan.NominalStickLength / 1_000_000.0:0.##} m² total"
            : $"{plan.TotalBoardFeet:0.#} bd ft total";
        // Metric rounds to whole millimetres; inches keep one decimal.
        var faceWidthText = UseMetricDisplay
            ? $"{plan.NominalFaceWidth:0} mm face"
            : $"{plan.NominalFaceWidth:0.#}\" face";
        var stickLengthText = UseMetricDisplay
            ? $"{plan.NominalStickLength:0} mm sticks"
            : $"{plan.NominalStickLength:0.#}\" sticks";
        shopping.AppendLine(
            $"{plan.TotalBoards} boards  ·  {faceWidthText} × {stickLengthText}  ·  {totalVolumeText}");
        shopping.AppendLine();

        if (!hasPhysicalBlanks)
        {
            // Part name is left-aligned in 28 characters and quantity right-aligned in 4, giving a
            // monospace-style table.
            shopping.AppendLine($"{"Part",-28} {"Qty",4}");
            shopping.AppendLine(new string('─', 34));
            foreach (var row in plan.PanelSummaries)
                shopping.AppendLine($"{row.PartName,-28} {row.Quantity,4}");
            shopping.AppendLine();
            shopping.AppendLine("Board count matches the diagrams above. No separate glue-up nest.");
        }
        else
        {
            // Each column has a fixed width so the rows line up under the header.
            shopping.AppendLine($"{"Row",4}  {"Part",-18} {"Qty",4} {"Rips",5} {"Blanks",7} {"Boards",7}");
            shopping.AppendLine(new string('─', UseMetricDisplay ? 58 : 56));
            foreach (var row in plan.PanelSummaries)
                shopping.AppendLine(
                    $"{row.RowNumber,4}  {row.PartName,-18} {row.Quantity,4} {row.RipCount,5} {row.GlueUpBlanks,7} {row.TotalBoards,7}");
            shopping.AppendLine();
            shopping.AppendLine("Boards = raw sticks to buy (rips × glue-up blanks).");
        }

        // TrimEnd removes the newline left by the final AppendLine.
        shoppingListText.Text = shopping.ToString().TrimEnd();

        var showBlanks = plan.GlueUpBlanks.Count > 0;
        blanksHeaderText.Visibility = showBlanks ? Visibility.Visible : Visibility.Collapsed;
        legendText.Visibility = showBlanks ? Visibility.Visible : Visibility.Collapsed;
        // Without blanks there is nothing to draw, so only the text remains and the canvas
        // collapses to zero size.
        if (!showBlanks)
        {
            legendText.Text = string.Empty;
            diagramCanvas.Width = 0;
            diagramCanvas.Height = 0;
            return;
        }

        legendText.Text =
            $"Yellow = panel face  ·  Orange = crosscut reserve (kerf {plan.SawKerf:0.###}{lenUnit}" +
            (plan.CrosscutGap > 1e-6 ? $" + trim gap {plan.CrosscutGap:0.###}{lenUnit}" : "") +
            ")  ·  Green dashed = edge-glue joint  ·  Gray = unused stick";

        // The scale is 6 px per inch or 0.28 px per mm, so a 96" stick is 576 px wide and a 2400
        // mm stick is 672 px.
        var pixelPerUnit = UseMetricDisplay ? 0.28 : 6.0;
        // At most eight blanks are drawn; the rest are counted in a note after the loop.
        var blanksToDraw = Math.Min(plan.GlueUpBlanks.Count, 8);
        var cursorY = 0.0;
        // This fixed width sets the label wrap width and the final canvas width. It is not derived
        // from stick lengths.
        var diagramWidth = 880.0;

        for (var b = 0; b < blanksToDraw; b++)
        {
            var blank = plan.GlueUpBlanks[b];

            // Blank length runs horizontally and blank width vertically.
            var stickPixelW = blank.BlankLength * pixelPerUnit;
            var stickPixelH = blank.BlankWidth * pixelPerUnit;
            var oxPixel = 4.0;

            // The stock face is added before the panels so that later children paint over it.
            DrawStockFace(oxPixel, cursorY, stickPixelW, stickPixelH);

            // Tracks, in plan units, the furthest end reached by any drawn panel; the unused tail
            // starts there.
            var usedAlong = 0.0;
            for (var p = 0; p < blank.Panels.Count; p++)
            {
                var panel = blank.Panels[p];
                var panelPixelW = panel.LengthOnBlank * pixelPerUnit;
                var panelPixelH = panel.WidthOnBlank * pixelPerUnit;
                var x = oxPixel + panel.StartAlongStick * pixelPerUnit;

                // A panel 2 px or less in either direction is skipped entirely, so it adds no
                // joints, no reserve and no usedAlong, and its length counts as unused.
                if (panelPixelW > 2 && panelPixelH > 2)
                {
                    var panelRect = new System.Windows.Shapes.Rectangle
                    {
                        Width = panelPixelW,
                        Height = panelPixelH,
                        Fill = new SolidColorBrush(
                            System.Windows.Media.Color.FromArgb(175, 255, 235, 100)),
                        Stroke = Brushes.DarkGreen,
                        StrokeThickness = 1.2
                    };
                    Canvas.SetLeft(panelRect, x);
                    Canvas.SetTop(panelRect, cursorY);
                    diagramCanvas.Children.Add(panelRect);

                    // RipCount − 1 evenly spaced dashed lines split the panel. With RipCount 3 on
                    // a 120 px-wide panel, vertical joints fall at x+40 and x+80.
                    if (blank.RipCount > 1)
                    {
                        if (blank.VerticalGlueJoints)
                        {
                            for (var r = 1; r < blank.RipCount; r++)
                            {
                                var gx = x + r * panelPixelW / blank.RipCount;
                                AddGlueJointLine(gx, cursorY, gx, cursorY + panelPixelH);
                            }
                        }
                        else
                        {
                            for (var r = 1; r < blank.RipCount; r++)
                            {
                                var gy = cursorY + r * panelPixelH / blank.RipCount;
                                AddGlueJointLine(x, gy, x + panelPixelW, gy);
                            }
                        }
                    }

                    // Using Max keeps the furthest end, so a panel listed out of order cannot pull
                    // usedAlong back.
                    usedAlong = Math.Max(usedAlong, panel.StartAlongStick + panel.LengthOnBlank);

                    // A reserve is drawn only between panels, never after the last one, and only
                    // when the spacing exceeds the 1e-6 tolerance.
                    if (p < blank.Panels.Count - 1
                        && plan.CrosscutSpacing > 1e-6)
                    {
                        // The reserve starts at this panel's end and spans the full stick height,
                        // not just the panel's height.
                        var gapX = oxPixel
                                   + (panel.StartAlongStick + panel.LengthOnBlank) * pixelPerUnit;
                        var gapPixelW = plan.CrosscutSpacing * pixelPerUnit;
                        if (gapPixelW > 1.5)
                        {
                            var gapRect = new System.Windows.Shapes.Rectangle
                            {
                                Width = gapPixelW,
                                Height = stickPixelH,
                                Fill = new SolidColorBrush(
                                    System.Windows.Media.Color.FromArgb(130, 255, 183, 77)),
                                Stroke = Brushes.DarkOrange,
                                StrokeThickness = 0.7,
                                StrokeDashArray = new DoubleCollection { 2, 2 }
                            };
                            Canvas.SetLeft(gapRect, gapX);
                            Canvas.SetTop(gapRect, cursorY);
                            diagramCanvas.Children.Add(gapRect);
                        }
                    }
                }
            }

            // Gray fills the stick from usedAlong to its end. For example, a 96" blank with
            // usedAlong 80 gives 16 × 6 = 96 px, which is drawn because it exceeds 3 px.
            if (usedAlong < blank.BlankLength - 1e-6)
            {
                var unusedPixelW = (blank.BlankLength - usedAlong) * pixelPerUnit;
                if (unusedPixelW > 3)
                {
                    var unusedRect = new System.Windows.Shapes.Rectangle
                    {
                        Width = unusedPixelW,
                        Height = stickPixelH,
                        Fill = new SolidColorBrush(
                            System.Windows.Media.Color.FromArgb(90, 200, 200, 200)),
                        Stroke = Brushes.Gray,
                        StrokeThickness = 0.6,
                        StrokeDashArray = new DoubleCollection { 3, 2 }
                    };
                    Canvas.SetLeft(unusedRect, oxPixel + usedAlong * pixelPerUnit);
                    Canvas.SetTop(unusedRect, cursorY);
                    diagramCanvas.Children.Add(unusedRect);
                }
            }

            // A single panel is captioned by row and copy, such as "R3 #2/4"; several panels show
            // their count and the blank's row.
            var partsLine = blank.Panels.Count == 1
                ? $"R{blank.Panels[0].RowNumber} #{blank.Panels[0].CopyIndex}/{blank.Panels[0].CopyTotal}"
                : $"{blank.Panels.Count} panels (R{blank.RowNumber})";

            var caption =
                $"Glue-up {blank.BlankNumber}: {partsLine}  ·  {blank.RawBoardsToPurchase} raw sticks for this blank";
            if (blank.NeedsLengthJoint)
                caption += "  ⚠ panel longer than stick";

            var blankLabel = new TextBlock
            {
                Text = caption,
                FontSize = 11,
                Foreground = Brushes.DarkSlateGray,
                TextWrapping = TextWrapping.Wrap,
                Width = diagramWidth - 8
            };
            // Measuring with unlimited height gives the wrapped label height before layout, which
            // the cursor advance below needs.
            blankLabel.Measure(new System.Windows.Size(diagramWidth - 8, double.PositiveInfinity));
            Canvas.SetLeft(blankLabel, 4);
            Canvas.SetTop(blankLabel, cursorY + stickPixelH + 4);
            diagramCanvas.Children.Add(blankLabel);

            // The next blank starts after the stick, its label and 14 px of spacing. For example,
            // 33 px + 15 px + 14 px moves the cursor down 62 px.
            cursorY += stickPixelH + blankLabel.DesiredSize.Height + 14;
        }

        // For 11 blanks this shows "+ 3 more", matching the eight-blank cap.
        if (plan.GlueUpBlanks.Count > 8)
        {
            var moreLabel = new TextBlock
            {
                Text = $"+ {plan.GlueUpBlanks.Count - 8} more glue-up blanks (see shopping list).",
                FontSize = 12,
                FontStyle = FontStyles.Italic,
                Foreground = Brushes.DimGray,
                Width = diagramWidth
            };
            moreLabel.Measure(new System.Windows.Size(diagramWidth, double.PositiveInfinity));
            Canvas.SetLeft(moreLabel, 0);
            Canvas.SetTop(moreLabel, cursorY);
            diagramCanvas.Children.Add(moreLabel);
            cursorY += moreLabel.DesiredSize.Height + 8;
        }

        diagramCanvas.Width = diagramWidth;
        // A WPF Canvas does not size itself to its children, so the size is set here; the height
        // is at least 1.
        diagramCanvas.Height = Math.Max(1, cursorY);
    }

    /// <summary>
    /// Draws the tan stick rectangle. Math.Max keeps each side at least 1 px even when a dimension
    /// is zero.
    /// </summary>
    private void DrawStockFace(
        double left,
        double top,
        double pixelW,
        double pixelH)
    {
        var stickRect = new System.Windows.Shapes.Rectangle
        {
            Width = Math.Max(1, pixelW),
            Height = Math.Max(1, pixelH),
            Fill = new SolidColorBrush(System.Windows.Media.Color.FromRgb(210, 180, 140)),
            Stroke = Brushes.Black,
            StrokeThickness = 1.2
        };
        Canvas.SetLeft(stickRect, left);
        Canvas.SetTop(stickRect, top);
        diagramCanvas.Children.Add(stickRect);
    }

    /// <summary>
    /// Line uses its own X1–Y2 coordinates without Canvas.SetLeft/SetTop, so callers pass positions
    /// already in canvas space.
    /// </summary>
    private void AddGlueJointLine(double x1, double y1, double x2, double y2)
    {
        var line = new System.Windows.Shapes.Line
        {
            X1 = x1,
            Y1 = y1,
            X2 = x2,
            Y2 = y2,
            Stroke = Brushes.DarkGreen,
            StrokeThickness = 1.2,
            StrokeDashArray = new DoubleCollection { 4, 3 }
        };
        diagramCanvas.Children.Add(line);
    }
}
