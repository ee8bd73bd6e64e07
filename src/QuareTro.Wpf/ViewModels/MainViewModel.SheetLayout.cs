using CommunityToolkit.Mvvm.ComponentModel;
using QuareTro.Models;
using QuareTro.Services;

namespace QuareTro.Wpf.ViewModels;

public partial class MainViewModel
{
    private sealed partial class QuareTroJsonImportPart
    {
        public double WidthMm { get; set; }

        public double LengthMm { get; set; }

        public string Note { get; set; }
    }

    /// <summary>
    /// Being a record struct, two boxes with equal coordinates, number and label compare equal.
    /// CutSizeLabel defaults to an empty string, so boxes without a label can omit it.
    /// </summary>
    private readonly record struct AsciiBoxRect(double X, double Y, double Width, double Height, int Number, string CutSizeLabel = "");

    public partial class SheetLayoutViewModel : ObservableObject
    {
        /// <summary>
        /// The toolkit generates a public SheetNumber property from this field, and likewise for
        /// each field below, raising PropertyChanged only when the value changes. Assign through
        /// the generated property, since writing the field directly notifies no bindings.
        /// </summary>
        [ObservableProperty]
        private int sheetNumber;

        [ObservableProperty]
        private double width;

        [ObservableProperty]
        private double height;

        [ObservableProperty]
        private double sheetRenderWidth;

        [ObservableProperty]
        private double sheetRenderHeight;

        [ObservableProperty]
        private double sheetOriginX;

        [ObservableProperty]
        private double sheetOriginY;

        [ObservableProperty]
        private double sheetRightX;

        [ObservableProperty]
        private double sheetBottomY;

        [ObservableProperty]
        private double datumX;

        [ObservableProperty]
        private double datumY;

        [ObservableProperty]
        private double trimLeft;

        [ObservableProperty]
        private double trimRight;

        [ObservableProperty]
        private double trimTop;

        [ObservableProperty]
        private double trimBottom;

        [ObservableProperty]
        private double trimStripRightCanvasLeft;

        [ObservableProperty]
        private double trimStripBottomCanvasTop;

        [ObservableProperty]
        private double usableAreaX;

        [ObservableProperty]
        private double usableAreaY;

        [ObservableProperty]
        private double usableAreaWidth;

        [ObservableProperty]
        private double usableAreaHeight;

        [ObservableProperty]
        private double sourceWidth;

        [ObservableProperty]
        private double sourceHeight;

        [ObservableProperty]
        private bool hasClearRipGuide;

        [ObservableProperty]
        private bool hasCutGuideSegments;

        [ObservableProperty]
        private bool isTightlyNested;

        [ObservableProperty]
        private bool hasClearCrosscutGuide;

        [ObservableProperty]
        private double clearCrosscutGuideY;
    }

    /// <summary>
    /// Screen pixels per inch of stock in the Layout tab; the view scales the result with the
    /// zoom.
    /// </summary>
    private const double LayoutPixelsPerInch = 6;

    /// <summary>
    /// Fills the Layout tab from a sheet result: one diagram per sheet, portrait stock drawn with
    /// its long side across as in the report, with full-length guide lanes for saw workflows and
    /// the strip guides for rip-first layouts. SourceWidth x SourceHeight is the drawn sheet in
    /// inches and print positions are inches from its corner.
    /// </summary>
    private void BuildSheetLayouts(PackingResult result)
    {
        LayoutSheets.Clear();
        SolidBracketLayouts.Clear();
        ClearSolidPanelGlueUpPlan();
        const double s = LayoutPixelsPerInch;
        var kerf = EffectiveSheetKerf;
        var isCnc = _lastSheetLayoutWorkflow == SheetCutWorkflow.CncNestCabinetParts;
        var isRipFirst = _lastSheetLayoutWorkflow == SheetCutWorkflow.RipFirstThenCrosscutShop;

        for (var i = 0; i < result.Sheets.Count; i++)
        {
            var sheet = result.Sheets[i];
            var sheetWidth = sheet.CustomWidth ?? result.SheetWidth;
            var sheetHeight = sheet.CustomHeight ?? result.SheetHeight;
            var swap = ShouldSwapPortraitSheetAxesForLayoutDisplay(sheetWidth, sheetHeight);
            var drawW = swap ? sheetHeight : sheetWidth;
            var drawH = swap ? sheetWidth : sheetHeight;
            var trims = swap ? result.EdgeTrims.ForSwappedSheetDimensions() : result.EdgeTrims;
            var sheetYield = trims.UsableWidth(drawW) * trims.UsableHeight(drawH) > 0
                ? sheet.UsedArea / (trims.UsableWidth(drawW) * trims.UsableHeight(drawH))
                : 0;

            var vm = new SheetLayoutViewModel
            {
                SheetNumber = i + 1,
                Label = $"Sheet {i + 1} of {result.Sheets.Count}",
                MaterialSpecies = BuildSheetStockMaterialCaption(sheet),
                DetailLine = $"{FormatSheetPartCutSizeLabel(sheetWidth, sheetHeight)} · {sheet.PlacedParts.Count} part(s) · yield {sheetYield:P1}",
                SourceWidth = drawW,
                SourceHeight = drawH,
                Width = drawW * s,
                Height = drawH * s,
                SheetRenderWidth = drawW * s,
                SheetRenderHeight = drawH * s,
                SheetRightX = drawW * s,
                SheetBottomY = drawH * s,
                TrimLeft = trims.Left * s,
                TrimRight = trims.Right * s,
                TrimTop = trims.Top * s,
                TrimBottom = trims.Bottom * s,
                TrimStripRightCanvasLeft = (drawW - trims.Right) * s,
                TrimStripBottomCanvasTop = (drawH - trims.Bottom) * s,
                UsableAreaX = trims.Left * s,
                UsableAreaY = trims.Top * s,
                UsableAreaWidth = Math.Max(0, trims.UsableWidth(drawW)) * s,
                UsableAreaHeight = Math.Max(0, trims.UsableHeight(drawH)) * s,
                DatumX = trims.Left * s,
                DatumY = trims.Top * s,
                IsTightlyNested = isCnc
            };

            var index = 1;
            foreach (var p in sheet.PlacedParts)
            {
                var x = swap ? p.Y : p.X;
                var y = swap ? p.X : p.Y;
                var w = swap ? p.Height : p.Width;
                var h = swap ? p.Width : p.Height;
                vm.Parts.Add(CreatePartLayout(p, index++, x, y, w, h,
                    $"@ {FormatDimension(x - trims.Left)}, {FormatDimension(y - trims.Top)}",
                    p.HasVisibleGrain, (p.GrainDirection == "Horizontal") != swap));
            }

            if (!isCnc)
            {
                // Lanes are found on the sheet as packed and drawn on the display axes: after a
                // portrait swap the sheet's X lanes become horizontal lines.
                var ripLanes = PlywoodOptimizer.GetFullRipLanePositions(sheet.PlacedParts, sheetWidth, sheetHeight, result.EdgeTrims, kerf);
                var crossLanes = PlywoodOptimizer.GetFullCrosscutLanePositions(sheet.PlacedParts, sheetWidth, sheetHeight, result.EdgeTrims, kerf);
                foreach (var lane in swap ? crossLanes : ripLanes)
                    vm.ClearRipGuideXs.Add(lane * s);
                foreach (var lane in swap ? ripLanes : crossLanes)
                    vm.ClearCrosscutGuideYs.Add(lane * s);

                if (isRipFirst)
                {
                    var segments = PlywoodOptimizer.GetBandScopedRipGuideSegments(sheet.PlacedParts, sheetWidth, sheetHeight, result.EdgeTrims, kerf)
                        .Concat(PlywoodOptimizer.GetStripInteriorCrosscutGuideSegments(sheet.PlacedParts, sheetWidth, sheetHeight, result.EdgeTrims, kerf));
                    foreach (var seg in segments)
                    {
                        vm.CutGuideSegments.Add(swap
                            ? new CutGuideSegmentViewModel { X1 = seg.Y1 * s, Y1 = seg.X1 * s, X2 = seg.Y2 * s, Y2 = seg.X2 * s }
                            : new CutGuideSegmentViewModel { X1 = seg.X1 * s, Y1 = seg.Y1 * s, X2 = seg.X2 * s, Y2 = seg.Y2 * s });
                    }
                }
            }

            vm.HasClearRipGuide = vm.ClearRipGuideXs.Count > 0;
            vm.HasClearCrosscutGuide = vm.ClearCrosscutGuideYs.Count > 0;
            vm.ClearCrosscutGuideY = vm.ClearCrosscutGuideYs.FirstOrDefault();
            vm.HasCutGuideSegments = vm.CutGuideSegments.Count > 0;
            LayoutSheets.Add(vm);
        }

        IsSolidLayoutMode = false;
        var placed = result.Sheets.Sum(sh => sh.PlacedParts.Count);
        LayoutHeader = $"Sheet layout · {result.Sheets.Count} sheet(s) · {placed} part(s) placed";
        LayoutMeta = $"{result.StrategyName} · sheet {FormatSheetPartCutSizeLabel(result.SheetWidth, result.SheetHeight)} · "
                     + $"kerf {FormatDimension(kerf)} · yield {result.Yield:P1}"
                     + (result.UnplacedParts.Count > 0 ? $" · {result.UnplacedParts.Count} unplaced" : string.Empty);
        UpdateLayoutTabSummary();
    }

    /// <summary>
    /// One drawn part: x, y, w and h are inches on the drawn stock, scaled for the screen and kept
    /// as they are for printing. The size label shows the part as entered.
    /// </summary>
    private PartLayoutViewModel CreatePartLayout(Part p, int printIndex, double x, double y, double w, double h,
        string datumCoordinateLabel, bool hasVisibleGrain, bool grainAlongX)
    {
        const double s = LayoutPixelsPerInch;
        return new PartLayoutViewModel
        {
            Id = p.Id,
            PrintIndex = printIndex,
            X = x * s,
            Y = y * s,
            Width = w * s,
            Height = h * s,
            PrintX = x,
            PrintY = y,
            PrintWidth = w,
            PrintHeight = h,
            SourceWidthInches = p.Width,
            SourceHeightInches = p.Height,
            DisplaySizeLabel = FormatSheetPartCutSizeLabel(p.Width, p.Height),
            DatumCoordinateLabel = datumCoordinateLabel,
            HasVisibleGrain = hasVisibleGrain,
            GrainAlongX = grainAlongX
        };
    }

    /// <summary>
    /// Rebuilds the Layout tab rows: three sheets side by side, or one per row when stacked.
    /// </summary>
    private void UpdateLayoutTabSummary()
    {
        LayoutSheetRows.Clear();
        var perRow = LayoutSheetPairsHorizontal ? 3 : 1;
        for (var i = 0; i < LayoutSheets.Count; i += perRow)
        {
            LayoutSheetRows.Add(new SheetPairRowViewModel
            {
                Left = LayoutSheets[i],
                Right = perRow > 1 && i + 1 < LayoutSheets.Count ? LayoutSheets[i + 1] : null,
                Third = perRow > 2 && i + 2 < LayoutSheets.Count ? LayoutSheets[i + 2] : null
            });
        }
    }

    /// <summary>
    /// Unit-bearing labels are written when a layout is built, so the last layout is built again
    /// in the new units.
    /// </summary>
    private void RefreshLayoutDisplayForUnits()
    {
        if (IsSolidLayoutMode)
        {
            if (_lastSolidOptimizationResult != null)
                BuildSolidBoardLayouts(_lastSolidOptimizationResult);
        }
        else if (_lastOptimizationResult != null)
        {
            BuildSheetLayouts(_lastOptimizationResult);
        }
    }

    /// <summary>
    /// The middle of the first gap between parts that no span covers, strictly inside (0,
    /// extent): a full-length cut lane. The margins before the first and after the last part are
    /// trim, not lanes.
    /// </summary>
    private static (bool Clear, double Lane) FindClearGuideLine(double extent, IEnumerable<(double Start, double End)> spans)
    {
        var ordered = spans.OrderBy(sp => sp.Start).ToList();
        if (ordered.Count == 0)
            return (false, 0);

        var reach = ordered[0].End;
        foreach (var (start, end) in ordered.Skip(1))
        {
            if (start > reach + 1e-6 && start < extent)
                return (true, (reach + start) / 2.0);
            reach = Math.Max(reach, end);
        }

        return (false, 0);
    }

    /// <summary>
    /// The sheet's own species, else the one species of its parts, else "mixed" or "Sheet stock".
    /// </summary>
    private static string BuildSheetStockMaterialCaption(Sheet sheet)
    {
        if (!string.IsNullOrWhiteSpace(sheet.MaterialSpecies))
            return sheet.MaterialSpecies.Trim();

        var species = sheet.PlacedParts
            .Select(p => p.MaterialSpecies?.Trim() ?? string.Empty)
            .Where(m => m.Length > 0)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();
        return species.Count switch
        {
            0 => "Sheet stock",
            1 => species[0],
            _ => "mixed"
        };
    }
}
