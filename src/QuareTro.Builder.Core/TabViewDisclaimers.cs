namespace QuareTro.Builder.Core;

/// <summary>
/// Fixed user-facing texts for each tab and print section, stating what each estimate leaves out.
/// </summary>
public static class TabViewDisclaimers
{
    /// <summary>Per-tab disclaimer for the floor view.</summary>
    public const string Floor =
        "Floor underlayment layout and sheet counts only — not joist direction, leveling, moisture barriers, or manufacturer install requirements.";

    /// <summary>Board-to-board gap note for deck layouts.</summary>
    public const string DeckBoardGapNote =
        "Board-to-board gap spacing is not included — counts and diagram use board face width only. Increase waste for gaps between courses (typical 1/8″–1/4″ not subtracted).";

    /// <summary>Deck rail post + inter-post spindle layout — plan estimate only.</summary>
    public const string DeckRailingNote =
        "Railing posts and spindles are a rectangular plan estimate only — not code approval, stair rails, height, or hardware. Default max clear is 4″ (typical U.S. residential “4″ sphere” guard rule); verify with your AHJ and baluster size.";

    /// <summary>
    /// Composed from the same sentences as DeckBoardGapNote and DeckRailingNote, copied inline
    /// rather than referenced; editing either note leaves this text unchanged, so change both
    /// together.
    /// </summary>
    public const string Deck =
        "Deck board layout and board counts only — not joists, ledger, footings, or code. "
        + "Board-to-board gap spacing is not included — counts and diagram use board face width only. Increase waste for gaps between courses (typical 1/8″–1/4″ not subtracted). "
        + "Diagonal layouts not modeled — add extra waste. "
        + "Same plan size limits as other tabs (see toolbar note). "
        + "Railing posts and spindles are a rectangular plan estimate only — not code approval, stair rails, height, or hardware. Default max clear is 4″ (typical U.S. residential “4″ sphere” guard rule); verify with your AHJ and baluster size.";

    /// <summary>
    /// Shortened deck text for the printed section; it keeps the gap and railing caveats in
    /// condensed form and is kept apart from Deck, which it does not reuse.
    /// </summary>
    public const string DeckPrint =
        "Deck board layout and optional railing counts from plan dimensions — not joists, ledger, footings, or code. Board gaps are not subtracted; add waste. Railing is a plan estimate only; verify guard rules locally.";

    /// <summary>Pitch vs sloped sheet — roof tab and printed roof section.</summary>
    public const string RoofPitchNote =
        "Length and width are footprint (plan view). Pitch with width sizes the sloped face for the diagram and sheet count — not just a line on the order.";

    public const string RoofSurfaceOnePlane =
        "One roof plane counts a single sloped sheathing face (shed, mono-slope, lean-to, or one side only).";

    /// <summary>
    /// Each face spans half the footprint width, so a 24′ wide footprint gives two faces sized from
    /// a 12′ run each; the order counts both faces.
    /// </summary>
    public const string RoofSurfaceTwoPlanes =
        "Two equal planes is a symmetric gable: two identical sloped faces, same pitch and same developed size, one on each side of the ridge. Footprint width is the full building; each face uses half the span. Order quantity includes both faces.";

    /// <summary>
    /// Summary roof text; its plane wording must agree with RoofSurfaceOnePlane and
    /// RoofSurfaceTwoPlanes and with the RoofSurfaceCount values.
    /// </summary>
    public const string Roof =
        "Roof sheathing layout on developed rectangular face(s) only — not rafters, trusses, drip edge, ice barrier, hips, valleys, dormers, or code. One plane = one sloped face; two equal planes = symmetric gable (two identical faces, both in the sheet count).";

    public const string ShedSheetsOnlyNote =
        "Sheets only — plywood/OSB panel sheathing (walls, floor, roof); not board siding, T1-11, or framing layout.";

    /// <summary>
    /// Thickness choices are recorded for the order only; sheet counts use the one shared stock
    /// size.
    /// </summary>
    public const string ShedMaterialNote =
        "Floor, wall, and roof thickness choices are for your order notes — layout counts use the shared sheet size above.";

    /// <summary>
    /// Repeats ShedSheetsOnlyNote word for word in its second sentence; keep the two in step when
    /// either changes.
    /// </summary>
    public const string Shed =
        "Rectangular shed sheathing totals only — floor (optional), four walls, gable triangles when gable roof, and roof faces. "
        + "Sheets only — plywood/OSB panel sheathing (walls, floor, roof); not board siding, T1-11, or framing layout. "
        + "Not skids, windows, trim, or code. One door opening optional; other faces plain.";

    public const string WallsTabNote =
        "This view: wall panel layout and sheet counts with optional openings and stagger — not studs, headers, or shear design.";

    /// <summary>Walls-only: even row vs custom rectangles (printed Walls section).</summary>
    public const string WallsEvenRowOpeningsNote =
        "Even row (default): same-size windows, clear gap between units, row centered on the wall — typical estimate. Custom openings: at most two rectangles for doors or odd layouts. Openings about 4′ wide or more usually affect sheet count.";
}

/// <summary>
/// Drywall and sheathing choices for the panel views, kept apart from the shed material enums.
/// </summary>
public enum PanelMaterial
{
    DrywallHalfInchStandard,
    DrywallFiveEighthsTypeX,
    DrywallMoistureResistant,
    SheathingOsbSevenSixteenth,
    SheathingPlywoodHalfInch
}

/// <summary>Stock panel size preset.</summary>
public enum PanelStockPreset
{
    /// <summary>4′ wide × 8′ tall</summary>
    Size4x8,

    /// <summary>4′ wide × 10′ tall</summary>
    Size4x10,

    /// <summary>4′ wide × 12′ tall</summary>
    Size4x12
}

public enum ShedWallMaterial
{
    OsbSevenSixteenth,
    PlywoodHalfInch,
    PlywoodThreeEighths,
    /// <summary>Board / shiplap / T1-11 style — not estimated on sheet layout.</summary>
    SolidWoodNotEstimated
}

public enum ShedFloorMaterial
{
    OsbSevenSixteenth,
    PlywoodHalfInch,
    PlywoodThreeQuarter,
    /// <summary>
    /// A board floor choice, listed among the panel choices; unlike NonPanelNotEstimated it has no
    /// note marking it as skipped by the sheet layout.
    /// </summary>
    WoodBoards,
    /// <summary>Gravel, slab, etc. — no sheet layout / count on floor.</summary>
    NonPanelNotEstimated
}

public enum ShedRoofMaterial
{
    OsbSevenSixteenth,
    PlywoodHalfInch,
    PlywoodFiveEighths
}

public enum ShedRoofStyle
{
    Gable,
    /// <summary>
    /// Single-slope roof; the gable triangles named in the Shed text apply only to Gable.
    /// </summary>
    ShedRoof
}

/// <summary>Shed only: no door, a door on a gable end, or a door on a side wall.</summary>
public enum ShedDoorPlacement
{
    None,
    GableEnd,
    SideWall
}

/// <summary>
/// Roof tab: one sloped rectangle vs two equal planes (symmetric gable — two identical faces).
/// </summary>
public enum RoofSurfaceCount
{
    /// <summary>Single sloped face.</summary>
    OnePlane,

    /// <summary>Two identical mirrored faces, same geometry.</summary>
    TwoEqualPlanes
}
