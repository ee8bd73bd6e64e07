/*
 * Turns a solid-wood packing result into the Layout tab's view models. Brackets are taken
 * narrowest first, and each board becomes a diagram with its length across the X axis. Parts on a
 * board are numbered in order along its length, and the board gets a one-line cut list. After the
 * boards, a glue-up plan is built for parts wider than the widest preferred stock width and stored
 * in a field with change notifications. The sheet-mode collections are cleared and the solid-mode
 * flag and header strings are set.
 */
using System.Collections.ObjectModel;
using System.Windows.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using QuareTro.Models;
using QuareTro.Wpf.Services;

namespace QuareTro.Wpf.ViewModels;

public partial class MainViewModel : ObservableObject
{
    public partial class SolidBoardLayoutViewModel : ObservableObject
    {
        /// <summary>
        /// Caption shown for one board diagram.
        /// </summary>
        [ObservableProperty]
        private string label = string.Empty;

        [ObservableProperty]
        private string cutListSummary = string.Empty;

        [ObservableProperty]
        private string boardDimensionOverlayLabel = string.Empty;

        public ObservableCollection<PartLayoutViewModel> Parts { get; } = new();
    }

    public partial class SolidBracketLayoutViewModel : ObservableObject
    {
        [ObservableProperty]
        private string name = string.Empty;

        [ObservableProperty]
        private double width;

        [ObservableProperty]
        private double boardLength;

        [ObservableProperty]
        private string nominalStockLabel = string.Empty;

        [ObservableProperty]
        private int boardsUsed;

        [ObservableProperty]
        private int placedParts;

        [ObservableProperty]
        private double wastePercent;

        [ObservableProperty]
        private double efficiencyPercent;

        /// <summary>
        /// One entry per board in the bracket, in the packer's board order.
        /// </summary>
        public ObservableCollection<SolidBoardLayoutViewModel> Boards { get; } = new();
    }

    public partial class CoveragePreviewCourseViewModel : ObservableObject
    {
        [ObservableProperty]
        private string label = string.Empty;

        public ObservableCollection<CoveragePreviewPieceViewModel> Pieces { get; } = new();
    }

    public partial class CoveragePreviewPieceViewModel : ObservableObject
    {
        [ObservableProperty]
        private string label = string.Empty;

        /// <summary>
        /// Default width used until a caller sets a size.
        /// </summary>
        [ObservableProperty]
        private double displayWidth = 40;

        /// <summary>
        /// Default fill colour, also used by floor pieces below.
        /// </summary>
        [ObservableProperty]
        private SolidColorBrush fill = new(Color.FromRgb(95, 129, 186));
    }

    public partial class CoverageFloorPieceViewModel : ObservableObject
    {
        [ObservableProperty]
        private double x;

        [ObservableProperty]
        private double y;

        [ObservableProperty]
        private double width = 20;

        [ObservableProperty]
        private double height = 12;

        [ObservableProperty]
        private SolidColorBrush fill = new(Color.FromRgb(95, 129, 186));

        [ObservableProperty]
        private string toolTip = string.Empty;
    }

    /// <summary>
    /// Holds up to three sheet layouts for one row; only the first slot is required.
    /// </summary>
    public sealed class SheetPairRowViewModel
    {
        public required SheetLayoutViewModel Left { get; init; }
        public SheetLayoutViewModel? Right { get; init; }
        public SheetLayoutViewModel? Third { get; init; }
        /// <summary>
        /// Derived from null so a view can test whether the second and third slots are filled.
        /// </summary>
        public bool HasRight => Right is not null;
        public bool HasThird => Third is not null;
    }

    /// <summary>
    /// Fills the Layout tab from a solid result: one entry per width bracket, one diagram per
    /// board with the board length across. Print positions are inches from the board corner. In
    /// panel mode the parts wider than the widest preferred stock also get a glue-up plan.
    /// </summary>
    private void BuildSolidBoardLayouts(PackingResult result)
    {
        // Sheet-mode collections are emptied so a previous sheet layout is not shown next to the
        // solid brackets.
        LayoutSheets.Clear();
        LayoutSheetRows.Clear();
        SolidBracketLayouts.Clear();
        // Scale from inches to pixels; render sizes use it, while print canvas sizes stay in
        // inches.
        const double s = LayoutPixelsPerInch;

        // Ascending width, so the narrowest bracket is listed first.
        foreach (var bracket in result.Brackets.OrderBy(b => b.Width))
        {
            // PlacedParts sums across every board in the bracket, and efficiency is the complement
            // of waste, e.g. waste 18.5 gives 81.5.
            var bracketVm = new SolidBracketLayoutViewModel
            {
                Name = bracket.Name,
                Width = bracket.Width,
                BoardLength = bracket.BoardLength,
                NominalStockLabel = $"{FormatDimension(bracket.Width)} x {FormatDimension(bracket.BoardLength)} stock",
                BoardsUsed = bracket.Boards.Count,
                PlacedParts = bracket.Boards.Sum(b => b.PlacedParts.Count),
                WastePercent = bracket.WastePercentage,
                EfficiencyPercent = 100 - bracket.WastePercentage
            };

            // The label counts from one, e.g. the second of three boards reads "Board 2 of 3".
            for (var b = 0; b < bracket.Boards.Count; b++)
            {
                var board = bracket.Boards[b];
                // Decides once per board whether a part's X or Y coordinate measures position
                // along the length; every later step reads from this flag.
                var xAlongLength = IsSolidBoardXAxisLength(board, bracket.Width, bracket.BoardLength);
                // Board length maps to width and bracket width to height, so the long side always
                // runs horizontally whatever the packer's axes were.
                var boardVm = new SolidBoardLayoutViewModel
                {
                    Label = $"Board {b + 1} of {bracket.Boards.Count}",
                    Width = bracket.BoardLength * s,
                    Height = bracket.Width * s,
                    SourceBoardWidthInches = bracket.Width,
                    SourceBoardLengthInches = bracket.BoardLength,
                    PrintCanvasWidth = bracket.BoardLength,
                    PrintCanvasHeight = bracket.Width,
                    BoardRenderWidth = bracket.BoardLength * s,
                    BoardRenderHeight = bracket.Width * s,
                    BoardDimensionOverlayLabel = FormatSheetPartCutSizeLabel(bracket.BoardLength, bracket.Width)
                };

                // Print indices start at 1 and follow the sorted order, so numbering runs from one
                // end of the board.
                var index = 1;
                foreach (var p in board.PlacedParts.OrderBy(p => xAlongLength ? p.X : p.Y))
                {
                    // Part height runs along the board and part width across it.
                    var along = xAlongLength ? p.X : p.Y;
                    var across = xAlongLength ? p.Y : p.X;
                    // The along position becomes the diagram's X and the part height its extent
                    // there; grain is drawn along X because X is the board length.
                    boardVm.Parts.Add(CreatePartLayout(p, index++, along, across, p.Height, p.Width,
                        $"@ {FormatDimension(along)}", hasVisibleGrain: true, grainAlongX: true));
                }

                // Each entry joins the print index, the base part name and the display size,
                // separated by commas.
                boardVm.CutListSummary = $"{boardVm.Parts.Count} part(s): "
                    + string.Join(", ", boardVm.Parts.Select(p => $"{p.PrintIndex}. {PartLabelPrintService.BaseNameFromPartId(p.Id)} {p.DisplaySizeLabel}"));
                bracketVm.Boards.Add(boardVm);
            }

            SolidBracketLayouts.Add(bracketVm);
        }

        // Runs after the board diagrams in every case; it clears itself when no glue-up applies.
        BuildSolidPanelGlueUpPlan(result);
        IsSolidLayoutMode = true;
        // Board total sums over all brackets; the unplaced suffix appears only when at least one
        // part was left out.
        var boards = result.Brackets.Sum(b => b.Boards.Count);
        LayoutHeader = $"Solid wood layout · {result.Brackets.Count} bracket(s) · {boards} board(s)";
        LayoutMeta = $"Board {FormatDimension(SolidBoardLength)} · kerf {FormatDimension(SolidKerfWidth)} · yield {result.Yield:P1}"
                     + (result.UnplacedParts.Count > 0 ? $" · {result.UnplacedParts.Count} unplaced" : string.Empty);
    }

    /// <summary>
    /// True when the board's X axis runs along its length, which the solid optimizer does; a
    /// layout whose parts only fit with X across the board reads as false.
    /// </summary>
    private static bool IsSolidBoardXAxisLength(Sheet board, double bracketWidth, double boardLength) =>
        board.PlacedParts.All(p => p.X + p.Height <= boardLength + 1e-6 && p.Y + p.Width <= bracketWidth + 1e-6);

    /// <summary>
    /// Panel mode plans glue-ups for parts wider than the widest preferred stock width, ripped
    /// from that stock. The plan is in the display units, as the glue-up view reads it.
    /// </summary>
    private void BuildSolidPanelGlueUpPlan(PackingResult result)
    {
        // When preferred widths are switched off the list is empty and any earlier plan is
        // cleared.
        var widths = UsePreferredSolidStockWidths ? GetPreferredSolidStockWidthsInInches() : new List<double>();
        if (widths.Count == 0)
        {
            ClearSolidPanelGlueUpPlan();
            return;
        }

        // Example: preferred widths 3.5 and 5.5 give a face of 5.5, so a 12-wide part needs a
        // glue-up and a 5.5-wide one does not, thanks to the 1e-6 tolerance.
        var face = widths.Max();
        // Unplaced parts are included so over-wide parts the packer could not place still get
        // planned. Grouping on base name, width and height merges identical parts into one row
        // with a count.
        var panels = result.Brackets
            .SelectMany(b => b.Boards)
            .SelectMany(b => b.PlacedParts)
            .Concat(result.UnplacedParts)
            .Where(p => p.Width > face + 1e-6)
            .GroupBy(p => (Name: PartLabelPrintService.BaseNameFromPartId(p.Id), p.Width, p.Height))
            .ToList();
        if (panels.Count == 0)
        {
            ClearSolidPanelGlueUpPlan();
            return;
        }

        // Converts inches to millimetres for metric display, e.g. 12 in becomes 304.8.
        var unit = UseMetricDisplay ? 25.4 : 1.0;
        var inputs = panels.Select((g, i) => new QuareTro.Core.SolidPanelGlueUpPlanner.GlueUpPanelInput
        {
            RowNumber = i + 1,
            PartName = g.Key.Name,
            Quantity = g.Count(),
            Width = g.Key.Width * unit,
            Length = g.Key.Height * unit
        }).ToList();
        // The planner gets a single end trim, the mean of start and end trim, e.g. 1 and 2 give
        // 1.5. Every length is passed in display units.
        _solidPanelGlueUpPlan = QuareTro.Core.SolidPanelGlueUpPlanner.Build(
            inputs,
            SolidBoardLength * unit,
            SolidEdgeTrim * unit,
            (SolidBoardStartTrim + SolidBoardEndTrim) / 2.0 * unit,
            SolidKerfWidth * unit,
            SolidCrosscutGap * unit,
            UseMetricDisplay,
            face * unit);
        // The backing field is set directly, so both dependent properties are announced by hand.
        OnPropertyChanged(nameof(SolidPanelGlueUpPlan));
        OnPropertyChanged(nameof(HasSolidPanelGlueUp));
    }

    private void ClearSolidPanelGlueUpPlan()
    {
        // Replaced with an empty plan instead of null, and bindings are told to re-read it.
        _solidPanelGlueUpPlan = new();
        OnPropertyChanged(nameof(SolidPanelGlueUpPlan));
        OnPropertyChanged(nameof(HasSolidPanelGlueUp));
    }
}
