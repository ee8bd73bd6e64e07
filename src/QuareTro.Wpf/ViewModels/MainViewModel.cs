/*
 * Holds the main window view model's constants, state fields, bound collections and read-only
 * display properties. Sheet spacing depends on the workflow: outside CNC nesting it is the saw
 * kerf, and in CNC nesting it is the router bit's diameter plus clearance. The CNC spacing summary
 * reuses that value. Each coverage label calls CalculateCoverageEstimate again on every read and
 * falls back to a placeholder when the estimate is invalid. The room preview geometry properties
 * each read GetCoverageRoomPreviewDimensions. The two combined-room drag flags only count while
 * the room shape index selects the two-rectangle mode.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Win32;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using QuareTro.Models;
using QuareTro.Wpf.Services;
using WpfClipboard = System.Windows.Clipboard;

namespace QuareTro.Wpf.ViewModels;

public partial class MainViewModel : ObservableObject
{
    private const int ManySpeciesWarningThreshold = 6;
    private const int MixedSpeciesPreviewLimit = 8;
    /// <summary>
    /// Caps the course strips listed in the preview summary; with 14 courses the summary reads
    /// "Preview courses: 14 (showing first 10)".
    /// </summary>
    private const int CoveragePreviewMaxCourses = 10;
    private const double CoveragePreviewMaxWidthPixels = 420d;
    private const int TapeSnapInchesDenominator = 16;
    /// <summary>
    /// Public tab indices, numbered 0 through 3 in this order.
    /// </summary>
    public const int TabOptimization = 0;
    public const int TabLayout = 1;
    public const int TabSettings = 2;
    public const int TabCoveragePlanner = 3;
    private const string UiPrefsFileName = "wpf-ui-prefs.json";
    private const string MaterialCostsFileName = "wpf-material-costs.json";
    private const double CoverageMaxRoomSideFeet = 80d;
    private const double CoverageMaxRoomAreaSqFt = 5000d;
    private string? _currentPartsListPath;
    private const string DefaultSlidingSawNotes = "Track saws or sliding table saws have no practical width limit. Perfect for breaking down full sheets in tight spaces. Track saws are portable and don't require extension tables.";

    private const string DefaultPartGroupColumnHeader = "Part #";
    private bool _isLoadingUiPreferences;
    private MixedSpeciesSolidRunMode _mixedSpeciesSolidRunMode;
    private PackingResult? _lastOptimizationResult;
    private PackingResult? _lastSolidOptimizationResult;
    private SheetCutWorkflow? _lastSheetLayoutWorkflow;
    /// <summary>
    /// One nullable yield and sheet count per workflow (rip-first shop, strict, CNC); null means no
    /// value is stored for that workflow.
    /// </summary>
    private double? _lastYieldRipFirstShop;
    private double? _lastYieldStrict;
    private double? _lastYieldCnc;
    private int? _lastSheetsRipFirstShop;
    private int? _lastSheetsStrict;
    private int? _lastSheetsCnc;
    private bool _lastOptimizeAppliedStrictSheetGuard;
    /// <summary>
    /// This flag and the pointer-active flag below feed HasPendingCombinedRoomDrag and
    /// IsCombinedRoomDragMode, which ignore both unless IsCombinedRoom is true.
    /// </summary>
    private bool _hasPendingCombinedRoomDrag;
    private bool _isCombinedRoomPointerActive;
    private double _pendingSecondRectLengthFeet;
    private double _pendingSecondRectWidthFeet;
    private double _slidingSawEdgeTrimInches;
    private string? _slidingSawPhotoPath;
    private double _pendingSecondRectOffsetXFeet;
    private double _pendingSecondRectOffsetYFeet;
    private List<string>? _partsGridColumnKeys;
    private Dictionary<string, double>? _partsGridColumnWidths;
    /// <summary>
    /// Starts from the shared Sheet.DefaultKerf rather than a separate literal.
    /// </summary>
    private double _slidingSawKerfInches = Sheet.DefaultKerf;
    private string _slidingSawNotes = DefaultSlidingSawNotes;
    private DimensionDisplayMode _previousDimensionDisplayMode;
    private QuareTro.Core.SolidPanelGlueUpPlanner.SolidPanelGlueUpPlan _solidPanelGlueUpPlan = new();
    private bool _firstSuccessCheckpointShown;

    /// <summary>
    /// The collections are never replaced, so bindings attach once; edit their contents instead.
    /// </summary>
    public ObservableCollection<PartRow> Parts { get; } = new();
    /// <summary>
    /// Like Parts, each of these is a get-only property set by its initializer, so the collection
    /// instance a binding sees stays the same.
    /// </summary>
    public ObservableCollection<MaterialOptionRow> MaterialLibrary { get; } = new();
    public ObservableCollection<SheetLayoutViewModel> LayoutSheets { get; } = new();
    public ObservableCollection<SheetPairRowViewModel> LayoutSheetRows { get; } = new();
    public ObservableCollection<SolidBracketLayoutViewModel> SolidBracketLayouts { get; } = new();
    public ObservableCollection<CoverageFloorPieceViewModel> CoverageFloorPieces { get; } = new();
    public ObservableCollection<RouterBit> RouterBits { get; } = new();

    private const int CoverageFloorPreviewMaxPieces = 400;
    private const int CoverageFloorPreviewMaxCellVisits = 2500;
    private const double CoverageFloorPreviewMinPieceInches = 1;

    /// <summary>
    /// Quick-start path indices, numbered 0 through 3 in this order.
    /// </summary>
    private const int QuickStartPathPicker = 0;
    private const int QuickStartPathTour = 1;
    private const int QuickStartPathSheet = 2;
    private const int QuickStartPathSolid = 3;

    /// <summary>
    /// The CommunityToolkit generator turns this field into a ShowFirstSuccessCheckpoint property
    /// that raises change notification.
    /// </summary>
    [ObservableProperty]
    private bool showFirstSuccessCheckpoint;

    public const string SheetCutWorkflowCompareTip = "Tip: Run Optimize in Rip-first, Strict, and CNC nest (when applicable) — sheet count and yield often differ; pick the layout that matches how you will cut.";

    /// <summary>
    /// True while either the sheet or the solid-wood optimization is busy.
    /// </summary>
    public bool IsOptimizationWorkRunning => IsSheetOptimizationBusy || IsSolidWoodOptimizationBusy;

    /// <summary>
    /// Compares the workflow after EffectiveSheetCutWorkflow maps it, so the raw selection alone
    /// does not decide CNC mode.
    /// </summary>
    public bool IsCncSheetWorkflow => EffectiveSheetCutWorkflow(SheetCutWorkflow) == SheetCutWorkflow.CncNestCabinetParts;

    public double EffectiveSheetKerf
    {
        get
        {
            // Outside CNC nesting the saw kerf is returned unchanged and the router bit settings
            // play no part.
            if (!IsCncSheetWorkflow) return Kerf;
            // Falls back to the first bit when no bit matches SelectedRouterBitId, and gives null
            // when the list is empty.
            var bit = RouterBits.FirstOrDefault(b => b.Id == SelectedRouterBitId) ?? RouterBits.FirstOrDefault();
            // A missing bit, or a bit whose diameter is zero or negative, is treated as 0.25 inch.
            var diameter = bit != null && bit.DiameterInches > 0 ? bit.DiameterInches : 0.25;
            // Negative clearance counts as 0, and the result never drops below 0.001; a 0.25" bit
            // with 0.02" clearance gives 0.27".
            return Math.Max(0.001, diameter + Math.Max(0, RouterBitClearanceInches));
        }
    }

    public string CncNestSpacingSummary
    {
        get
        {
            // Uses the same lookup as EffectiveSheetKerf, so the bit named here is the bit whose
            // diameter went into the spacing.
            var bit = RouterBits.FirstOrDefault(b => b.Id == SelectedRouterBitId) ?? RouterBits.FirstOrDefault();
            var bitName = bit?.Name ?? "bit";
            // As in EffectiveSheetKerf, a missing bit or one with zero or negative diameter shows
            // the 0.25" that was actually used.
            var diameter = bit != null && bit.DiameterInches > 0 ? bit.DiameterInches : 0.25;
            // Clearance of 0.0005" or less is left out of the text; with 0.02" clearance on a
            // 0.25" bit it reads 0.27" (bit 0.25" + 0.02" clearance).
            if (RouterBitClearanceInches > 0.0005)
                return $"Nest spacing: {EffectiveSheetKerf:0.####}\" ({bitName} {diameter:0.####}\" + {RouterBitClearanceInches:0.####}\" clearance)";
            return $"Nest spacing: {EffectiveSheetKerf:0.####}\" ({bitName})";
        }
    }

    /// <summary>
    /// The two headers swap together, so the grid's first dimension column is Length when
    /// InputLengthThenWidthForSheetParts is set and Width otherwise.
    /// </summary>
    public string PrimaryPartDimensionHeader => InputLengthThenWidthForSheetParts ? "Length" : "Width";
    public string SecondaryPartDimensionHeader => InputLengthThenWidthForSheetParts ? "Width" : "Length";

    public bool UseMetricDisplay => DimensionDisplayMode == DimensionDisplayMode.Metric;
    public bool UseFineImperialFractions => DimensionDisplayMode == DimensionDisplayMode.ImperialFraction64;
    /// <summary>
    /// True for every imperial mode; only metric disables the precision choice.
    /// </summary>
    public bool CanAdjustImperialPrecision => DimensionDisplayMode != DimensionDisplayMode.Metric;

    /// <summary>
    /// The default arm covers the 1/16-fraction mode and any other mode not named above.
    /// </summary>
    public string DisplayUnitsBadge => DimensionDisplayMode switch
    {
        DimensionDisplayMode.Metric => "Metric (mm)",
        DimensionDisplayMode.ImperialDecimal3 => "Imperial (0.000\")",
        DimensionDisplayMode.ImperialFraction64 => "Imperial (1/64\")",
        _ => "Imperial (1/16\")"
    };

    /// <summary>Formats a length in inches in the current display units.</summary>
    public string FormatDimension(double inches) => DimensionFormatter.Format(inches, DimensionDisplayMode);

    /// <summary>
    /// Formats each side separately in the current display units, giving "width x height".
    /// </summary>
    private string FormatSheetPartCutSizeLabel(double width, double height) =>
        $"{FormatDimension(width)} x {FormatDimension(height)}";

    /// <summary>
    /// The material and stock-width labels below append this suffix, so they switch units together
    /// with the display mode.
    /// </summary>
    public string WorkingUnitSuffix => UseMetricDisplay ? "mm" : "in";
    public string CoverageMaterialLengthLabel => "Material Length (" + WorkingUnitSuffix + ")";
    public string CoverageMaterialWidthLabel => "Material Width (" + WorkingUnitSuffix + ")";
    public string SolidAdditionalStockWidthsLabel => "Additional Stock Widths (" + WorkingUnitSuffix + ")";
    /// <summary>
    /// The sample widths are written in the active unit, millimetres or inches.
    /// </summary>
    public string SolidAdditionalStockWidthsExample => UseMetricDisplay ? "89,115,140,165,205" : "3,4,5,6,8";
    public string SolidPanelModeLabel => UsePreferredSolidStockWidths
        ? "Panel mode: ON (preferred widths active)"
        : "Panel mode: OFF (natural width brackets)";
    /// <summary>
    /// Only index 0 means length-with-length; any other index is reported as running with room
    /// width.
    /// </summary>
    public string CoverageDirectionLabel => CoverageDirectionIndex == 0
        ? "Direction: material length runs with room length."
        : "Direction: material length runs with room width.";
    /// <summary>
    /// Shape index 1 is the L-shape and 2 is the two-rectangle combine; any other value is a plain
    /// rectangle, matching CoverageRoomShapeLabel.
    /// </summary>
    public bool IsLShapedRoom => CoverageRoomShapeIndex == 1;
    public bool IsCombinedRoom => CoverageRoomShapeIndex == 2;

    /// <summary>True while combined-room drag changes are not reflected in quantity output yet.</summary>
    public bool HasPendingCombinedRoomDrag => IsCombinedRoom && _hasPendingCombinedRoomDrag;

    /// <summary>True while combined-room preview has unfinalized drag changes.</summary>
    public bool IsCombinedRoomDragDirty => HasPendingCombinedRoomDrag;

    /// <summary>True while combined-room preview should use drag-safe values (pending or pointer-active).</summary>
    public bool IsCombinedRoomDragMode => IsCombinedRoom && (_hasPendingCombinedRoomDrag || _isCombinedRoomPointerActive);

    /// <summary>
    /// Each property calls GetSecondaryRectFeet on its own, so every read recomputes the rectangle.
    /// </summary>
    public double DragRectBLengthFeet => GetSecondaryRectFeet().Length;
    public double DragRectBWidthFeet => GetSecondaryRectFeet().Width;
    public double DragRectBOffsetXFeet => GetSecondaryRectFeet().OffsetX;
    public double DragRectBOffsetYFeet => GetSecondaryRectFeet().OffsetY;

    /// <summary>
    /// Switches between the finalize prompt and the drag tip as soon as a pending drag exists.
    /// </summary>
    public string CombinedRoomDragStatus => HasPendingCombinedRoomDrag
        ? "Preview-only edit active. Click 'Finalize (Apply to Fields)' to save Rect B size/offset values."
        : "Tip: drag blue Rect B to move, or drag its corner to resize. These drag edits stay preview-only until you finalize.";

    /// <summary>
    /// A frozen WPF brush can no longer be modified and can be shared across threads.
    /// </summary>
    private static SolidColorBrush CreateFrozenBrush(byte r, byte g, byte b)
    {
        var brush = new SolidColorBrush(Color.FromRgb(r, g, b));
        brush.Freeze();
        return brush;
    }

    public string CoverageRoomShapeLabel => CoverageRoomShapeIndex switch
    {
        1 => "Room shape: L-shape",
        2 => "Room shape: Two-rectangle combine",
        _ => "Room shape: Rectangle"
    };

    /// <summary>
    /// Negative notch sizes are shown as zero, and feet are converted to inches before formatting;
    /// 3.5 ft becomes 42 inches.
    /// </summary>
    public string CoverageNotchWidthLabel => "Notch W: " + FormatDimension(Math.Max(0, CoverageLNotchWidthFeet) * 12);
    public string CoverageNotchDepthLabel => "Notch D: " + FormatDimension(Math.Max(0, CoverageLNotchDepthFeet) * 12);

    /// <summary>
    /// This label and the coverage labels after it each compute a fresh estimate on every read
    /// instead of caching one.
    /// </summary>
    public string CoverageAreaLabel
    {
        get
        {
            var estimate = CalculateCoverageEstimate();
            if (!estimate.IsValid) return "Area: enter room and material dimensions.";
            return $"Area: {estimate.RoomAreaSqFt:0.##} sq ft · material piece: {estimate.PieceAreaSqFt:0.##} sq ft";
        }
    }

    public string CoveragePiecesLabel
    {
        get
        {
            var estimate = CalculateCoverageEstimate();
            if (!estimate.IsValid) return "Pieces needed: -";
            // A negative waste percentage is shown as 0% here; the counts come from the estimate
            // as computed.
            return $"Pieces needed: {estimate.PiecesWithWaste} (base {estimate.BasePieces}, waste {Math.Max(0, CoverageWastePercent):0.#}%)";
        }
    }

    public string CoveragePatternLabel
    {
        get
        {
            var estimate = CalculateCoverageEstimate();
            if (!estimate.IsValid) return "Pattern: -";
            if (estimate.UsesAreaOnly) return "Pattern estimate: area-based count for complex room shape.";
            return $"Pattern estimate: {estimate.Courses} course(s) x {estimate.PiecesPerCourse} piece(s) per course · approx {estimate.EndCuts} end cut(s)";
        }
    }

    public string CoverageCostLabel
    {
        get
        {
            var estimate = CalculateCoverageEstimate();
            if (!estimate.IsValid) return "Estimated material cost: -";
            // A price of zero or less shows a prompt instead of a $0.00 total.
            if (CoverageUnitCost <= 0) return "Estimated material cost: enter price per piece to calculate.";
            return $"Estimated material cost: ${estimate.EstimatedCost:0.00} (@ ${CoverageUnitCost:0.##} each)";
        }
    }

    public string CoveragePreviewSummaryLabel
    {
        get
        {
            var estimate = CalculateCoverageEstimate();
            if (!estimate.IsValid) return "Preview: enter valid room and material dimensions.";
            // Non-rectangular rooms fall back to an area-only count, so no course strips are
            // described.
            if (estimate.UsesAreaOnly) return "Preview: this room shape uses area-based quantity estimate. Course strips are shown for rectangle mode.";
            var shown = Math.Min(estimate.Courses, CoveragePreviewMaxCourses);
            var truncated = estimate.Courses > CoveragePreviewMaxCourses
                ? $" (showing first {shown})"
                : string.Empty;
            return $"Preview courses: {estimate.Courses}{truncated}. Blue blocks are full pieces; amber blocks are end cuts.";
        }
    }

    /// <summary>
    /// Each preview size or position property calls GetCoverageRoomPreviewDimensions again rather
    /// than sharing one result.
    /// </summary>
    public double CoverageRoomPreviewWidth => GetCoverageRoomPreviewDimensions().PreviewWidth;
    public double CoverageRoomPreviewHeight => GetCoverageRoomPreviewDimensions().PreviewHeight;
    public double CoverageRoomPreviewMainWidth => GetCoverageRoomPreviewDimensions().MainWidth;
    public double CoverageRoomPreviewMainHeight => GetCoverageRoomPreviewDimensions().MainHeight;
    public double CoverageRoomPreviewCutoutX => GetCoverageRoomPreviewDimensions().CutoutX;
    public double CoverageRoomPreviewCutoutWidth => GetCoverageRoomPreviewDimensions().CutoutWidth;
    public double CoverageRoomPreviewCutoutHeight => GetCoverageRoomPreviewDimensions().CutoutHeight;
    public double CoverageRoomPreviewSecondRectX => GetCoverageRoomPreviewDimensions().SecondRectX;
    public double CoverageRoomPreviewSecondRectY => GetCoverageRoomPreviewDimensions().SecondRectY;
    public double CoverageRoomPreviewSecondRectWidth => GetCoverageRoomPreviewDimensions().SecondRectWidth;
    public double CoverageRoomPreviewSecondRectHeight => GetCoverageRoomPreviewDimensions().SecondRectHeight;
    /// <summary>
    /// The resize handle stays 16 units square at every room size.
    /// </summary>
    public double CoverageRoomPreviewSecondRectHandleSize => 16;

    /// <summary>
    /// Reusable copy for the CSV import guide.
    /// </summary>
    private const string TypicalUserImportHelp =
        "Most shops never need a special file format.\n\n"
        + "EASIEST\n"
        + "Type parts in the grid, or paste from Excel.\n\n"
        + "CSV LAYOUT (first row is the header)\n\n"
        + "Name,Width,Length,Quantity,Material\n"
        + "Wood part,4,20.46,3,oak\n"
        + "Wood part,5,15.52,3,maple\n"
        + "Wood part,5,42,3,oak\n"
        + "Wood part,4,35.13,2,walnut\n\n"
        + "Length can also be called Height. Qty works as Quantity. "
        + "Skip title rows above the header. "
        + "Fill in extra columns in the grid if you leave them out.\n\n"
        + "FROM DOORCUT\n"
        + "If DoorCut gave you an export (.json), pick that file in Import Parts List.\n\n"
        + "AFTER IMPORT\n"
        + "Assign materials if a name did not match, then Optimize or Optimize Solid Wood.";
}
