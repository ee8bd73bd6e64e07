/*
 * Nested types of the main view model: a flat preferences bag, stored material-cost and router-bit
 * entries, observable rows for the parts grid and material list, a coverage-estimate record, and
 * the shapes of a JSON import. Property initializers set the values a new UiPreferences starts
 * with, and nullable members can hold "no value stored" as distinct from zero or false. The two
 * row classes use the toolkit's source-generated properties. Their partial change hooks keep
 * dependent state in step: a part's material warning, and whether a material option counts as a
 * sheet good.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Security.Cryptography;
using System.Text.Encodings.Web;
using System.Text.Json;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Win32;
using QuareTro.Core;

namespace QuareTro.Wpf.ViewModels;

public partial class MainViewModel : ObservableObject
{
    private sealed partial class UiPreferences
    {
        /// <summary>
        /// Defaults to true, so a new preferences object treats grain as visible until a stored
        /// value says otherwise.
        /// </summary>
        public bool AssumeVisibleGrainForTesting { get; set; } = true;
        /// <summary>
        /// Grain direction is kept as a free text label, not an enum, so any string round-trips
        /// unchanged.
        /// </summary>
        public string PartGrainDirectionLabel { get; set; } = "Vertical";
        public bool MaterialHasGrain { get; set; } = true;
        public bool MatchGrainDirection { get; set; } = true;
        public bool UsePreferredSolidStockWidths { get; set; } = true;
        public bool UseFineImperialFractions { get; set; } = true;
        public double SolidNominalThicknessInches { get; set; } = 1.0;
        /// <summary>
        /// Has no initializer, so the first shape index, 0, is the starting selection.
        /// </summary>
        public int CoverageRoomShapeIndex { get; set; }
        public double CoverageRoomLengthFeet { get; set; } = 12.0;
        public double CoverageRoomWidthFeet { get; set; } = 10.0;
        /// <summary>
        /// Room sizes above are in feet and piece sizes here are in inches, so any area math must
        /// convert one of them.
        /// </summary>
        public double CoveragePieceLengthInches { get; set; } = 48.0;
        public double CoveragePieceWidthInches { get; set; } = 24.0;
        public double CoverageWastePercent { get; set; } = 10.0;
        public double CoverageLNotchWidthFeet { get; set; } = 4.0;
        public double CoverageLNotchDepthFeet { get; set; } = 3.0;
        public double CoverageSecondRectLengthFeet { get; set; } = 8.0;
        public double CoverageSecondRectWidthFeet { get; set; } = 6.0;
        public double CoverageSecondRectOffsetXFeet { get; set; } = 6.0;
        public double CoverageSecondRectOffsetYFeet { get; set; } = 4.0;
        public bool ShowGrainOverlayInLayout { get; set; } = true;
        public bool ShowDatumCoordinateCallouts { get; set; } = true;
        /// <summary>
        /// Nullable, so null means no workflow was ever chosen, which differs from the value 0.
        /// </summary>
        public int? SheetCutWorkflow { get; set; }
        public double Kerf { get; set; } = 0.125;
        public double EdgeTrim { get; set; } = 0.25;
        public bool InputLengthThenWidthForSheetParts { get; set; }
        /// <summary>When non-empty, replaces the default label on the parts grid group column heading.</summary>
        public string? PartGroupColumnHeader { get; set; }
        /// <summary>
        /// Each label-print flag is a nullable bool, so a missing setting stays null instead of
        /// reading as false.
        /// </summary>
        public bool? LabelPrintIncludePartName { get; set; }
        public bool? LabelPrintIncludeCutSize { get; set; }
        public bool? LabelPrintIncludeMaterial { get; set; }
        public bool? LabelPrintIncludeGroupTag { get; set; }
        public bool? LabelPrintIncludeSheetNumber { get; set; }
        public double SolidBoardLength { get; set; } = 96.0;
        public double SolidKerfWidth { get; set; } = 0.125;
        public double SolidExtraWidth { get; set; } = 0.5;
        public double SolidExtraLength { get; set; } = 0.5;
        public double SolidBoardStartTrim { get; set; } = 0.25;
        public double SolidBoardEndTrim { get; set; } = 0.25;
        public string? SelectedRouterBitId { get; set; }
        /// <summary>
        /// No initializer, so clearance starts at 0.
        /// </summary>
        public double RouterBitClearanceInches { get; set; }
        /// <summary>
        /// Null means no user bits were stored; an empty list means the user has none.
        /// </summary>
        public System.Collections.Generic.List<RouterBitPreference>? UserRouterBits { get; set; }
        // ---- Table-saw handling for long solid stock ----
        public double SolidCrosscutGap { get; set; }
        public double SolidEdgeTrim { get; set; }
        /// <summary>
        /// Extra stock widths are held as one comma-separated string, not a list.
        /// </summary>
        public string? SolidAdditionalStockWidthsCsv { get; set; }
        // ---- No-grain / sliding‑saw options ----
        /// <summary>Saw kerf used by the no‑grain sliding‑saw workflow (inches).</summary>
        public double? SlidingSawKerfInches { get; set; }

        /// <summary>Per‑cut edge trim used by the no‑grain sliding‑saw cut planner (inches).</summary>
        public double? SlidingSawEdgeTrimInches { get; set; }

        public string? SlidingSawNotes { get; set; }

        /// <summary>Optional path to a photo of the saw set.</summary>
        public string? SlidingSawPhotoPath { get; set; }
        /// <summary>
        /// Null means no saved column layout; an empty list is a stored layout with no keys.
        /// </summary>
        public List<string>? PartsGridColumnKeys { get; set; }
        // ------ Column width persistence ------
        /// <summary>Persisted parts‑grid column widths.</summary>
        public Dictionary<string, double>? PartsGridColumnWidths { get; set; }
    }

    /// <summary>
    /// Stored form of a material option; the sheet and cut values are nullable, while
    /// MaterialOptionRow holds the same values as non-nullable doubles.
    /// </summary>
    private sealed class MaterialCostPreference
    {
        public string MaterialName { get; set; } = string.Empty;
        public double CostPerBdFt { get; set; }
        public string? Category { get; set; }
        public double? ThicknessInches { get; set; }
        public double? SheetWidth { get; set; }
        public double? SheetHeight { get; set; }
        public double? KerfInches { get; set; }
        public double? EdgeTrimInches { get; set; }
        public bool IsUserAdded { get; set; }
    }

    /// <summary>
    /// Plain stored entry for a router bit; Id and Name start as empty strings, never null.
    /// </summary>
    private sealed class RouterBitPreference
    {
        public string Id { get; set; } = string.Empty;
        public string Name { get; set; } = string.Empty;
        public double DiameterInches { get; set; }
    }

    public partial class PartRow : ObservableObject
    {
        /// <summary>
        /// The toolkit generates a public Width property from this field that raises
        /// PropertyChanged, plus partial OnWidthChanged hooks; each field below follows the same
        /// pattern.
        /// </summary>
        [ObservableProperty]
        private double width;

        [ObservableProperty]
        private double height;

        [ObservableProperty]
        private string name = string.Empty;

        /// <summary>
        /// New rows start with a quantity of 1, not 0.
        /// </summary>
        [ObservableProperty]
        private int quantity = 1;

        [ObservableProperty]
        private string material = string.Empty;

        [ObservableProperty]
        private string partGroupTag = string.Empty;

        [ObservableProperty]
        private bool isDemoModified;

        /// <summary>Set when this part’s material does not match any known sheet type; per-row red warning.</summary>
        [ObservableProperty]
        private bool hasMaterialWarning;

        /// <summary>
        /// Only clears the warning, and only for a non-blank material. Setting a blank or
        /// whitespace material leaves the current flag as it is, and nothing in this class sets it
        /// to true.
        /// </summary>
        partial void OnMaterialChanged(string value)
        {
            if (!string.IsNullOrWhiteSpace(value))
            {
                HasMaterialWarning = false;
            }
        }
    }

    public partial class MaterialOptionRow : ObservableObject
    {
        [ObservableProperty]
        private string displayName = string.Empty;

        [ObservableProperty]
        private string category = string.Empty;

        [ObservableProperty]
        private double costPerBdFt;

        [ObservableProperty]
        private double thicknessInches;

        [ObservableProperty]
        private double sheetWidth;

        [ObservableProperty]
        private double sheetHeight;

        [ObservableProperty]
        private double kerfInches;

        [ObservableProperty]
        private double edgeTrimInches;

        [ObservableProperty]
        private bool isUserAdded;

        /// <summary>
        /// Computed from the two sheet dimensions and not stored. For example, width 48 and height
        /// 0 gives false, and then height 96 gives true.
        /// </summary>
        public bool IsSheetGood => SheetWidth > 0 && SheetHeight > 0;

        /// <summary>
        /// IsSheetGood has no backing field, so bindings to it update only because each dimension's
        /// change hook raises this notification.
        /// </summary>
        partial void OnSheetWidthChanged(double value)
        {
            OnPropertyChanged(nameof(IsSheetGood));
        }

        partial void OnSheetHeightChanged(double value)
        {
            OnPropertyChanged(nameof(IsSheetGood));
        }
    }

    /// <summary>Rough material estimate for sheet goods, solid rough stock, or area-only quantities.</summary>
    private readonly record struct CoverageEstimate(
        bool IsValid,
        double RoomAreaSqFt,
        double PieceAreaSqFt,
        int Courses,
        int PiecesPerCourse,
        int BasePieces,
        int PiecesWithWaste,
        int EndCuts,
        double EstimatedCost,
        bool UsesAreaOnly);

    /// <summary>
    /// JSON written with the same casing as Windows-built exports: <c>ExportUnit</c> and parts under
    /// <c>SheetParts</c> with <c>PartName</c>, <c>Material</c>, <c>Quantity</c>.
    /// </summary>
    private sealed class QuareTroJsonImportPayload
    {
        /// <summary>
        /// Kept as raw strings; nothing in this class checks the format or unit values.
        /// </summary>
        public string? Format { get; set; }
        public string? ExportUnit { get; set; }
        public List<QuareTroJsonImportPart>? SheetParts { get; set; }
    }

    private sealed partial class QuareTroJsonImportPart
    {
        public string? PartName { get; set; }
        public string? Material { get; set; }
        /// <summary>
        /// A non-nullable int, so a part whose quantity is missing in the JSON ends up with 0.
        /// </summary>
        public int Quantity { get; set; }
    }
}
