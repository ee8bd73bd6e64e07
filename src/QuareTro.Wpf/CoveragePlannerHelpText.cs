/*
 * Keeps the help wording for the Coverage Planner floor estimator as string constants: a dialog
 * title, a tab intro, four short tab-panel texts, a short dialog body and a long full guide.
 * Nothing here computes anything. The counting rules quoted in the text are written out by hand,
 * so they must be edited here if the planner's math changes. Several points, such as the waste tip
 * and the rule that room size stays in feet, appear in more than one constant and need matching
 * edits.
 */
using System.Windows;

namespace QuareTro.Wpf;

/// <summary>
/// Help text for the Coverage Planner beta tool (Settings tab + help dialog).
/// </summary>
internal static class CoveragePlannerHelpText
{
    /// <summary>
    /// The full guide's "Help → Coverage Planner (Beta)" references repeat this title as literal
    /// text.
    /// </summary>
    public const string DialogTitle = "Coverage Planner (Beta)";

    /// <summary>
    /// The + joins constant strings into one compile-time constant. Each piece carries its own
    /// trailing space because concatenation adds no separator.
    /// </summary>
    public const string TabIntro =
        "Experimental floor / underlayment estimator for simple home projects. "
        + "Enter room size (feet), material piece size, run direction, waste, and price — "
        + "then read piece count, pattern, cost, and previews. "
        + "Separate from the Parts grid and Optimize; it does not cut cabinet layouts.";

    /// <summary>
    /// The five steps are joined by "\n" with no trailing newline, so the text ends on step 5.
    /// </summary>
    public const string TabPanelSteps =
        "1. Choose room shape and enter room length and width (feet).\n"
        + "2. For L-shape, set notch width and depth. For combine mode, set Rect B or drag it in the preview, then Finalize.\n"
        + "3. Enter material piece length and width (follows your inch/mm display setting).\n"
        + "4. Set waste %, optional price per piece, and run direction.\n"
        + "5. Read piece count, cost, and the previews below the form.";

    /// <summary>
    /// Rectangles are described as courses × pieces per course; the other shapes use the area-based
    /// count that Body spells out.
    /// </summary>
    public const string TabPanelShapes =
        "Rectangle — course × pieces-per-course count; placement preview shows each run.\n"
        + "L-shape — area-based count; notch cuts the missing corner.\n"
        + "Two-rectangle combine — drag blue Rect B to move or resize; Finalize copies values into the fields. Area-based count for the combined footprint.";

    /// <summary>
    /// Each output label is a line matching a caption named in the text: Area, Pieces needed,
    /// Pattern and the two previews.
    /// </summary>
    public const string TabPanelOutput =
        "Area — room sq ft and one material piece area.\n"
        + "Pieces needed — base count plus waste.\n"
        + "Pattern — courses and end cuts for rectangles; area-based note for L-shape and combine modes.\n"
        + "Room footprint — scaled room with material grid. Placement preview — course strips (rectangle rooms only).";

    /// <summary>
    /// The tips repeat points from TabIntro and Body, so a wording change is needed in each place.
    /// </summary>
    public const string TabPanelTips =
        "Separate from the Parts grid and Optimize — planning estimates only, not cabinet cut layouts.\n"
        + "Room fields stay in feet even when material fields show mm.\n"
        + "Add 5–10% waste for straight runs; more for diagonal or herringbone (not modeled here).\n"
        + "Full guide: Help → Coverage Planner (Beta), or click ? next to the title.";

    /// <summary>
    /// Short dialog summary. It ends by pointing to the full guide and lists only the blue and
    /// orange preview colours.
    /// </summary>
    public const string DialogBody =
        """
        COVERAGE PLANNER (BETA)

        A quick buy-list helper for flooring, underlayment, and similar sheet goods on a flat floor — not for cabinet cutlists.

        QUICK STEPS
        1. Settings tab → pick Coverage Planner.
        2. Choose room shape (rectangle, L-shape, or two-rectangle combine).
        3. Enter room length and width in feet; add notch or Rect B fields if needed.
        4. Enter material piece length and width (inches or mm per your display mode).
        5. Set waste %, price per piece, and run direction (lengthwise / widthwise).
        6. Read piece count, cost, room footprint preview, and course strips.

        ROOM SHAPES
        • Rectangle — course × pieces-per-course math; placement preview shows each run.
        • L-shape — area-based piece count; notch width/depth cut the corner.
        • Two-rectangle combine — drag blue Rect B to move/resize; Finalize saves   to the fields. Area-based count for the combined footprint.

        PREVIEW COLORS
        • Blue — full material piece.
        • Orange — end cut along a course, or piece trimmed to the room boundary.

        More detail: Help → Coverage Planner (Beta).
        """;

    /// <summary>
    /// Full guide text. Its area-based rule is ceiling of room area ÷ piece area: a 12 × 10 ft room
    /// (120 sq ft) with 48" × 96" pieces (32 sq ft) gives ceil(3.75) = 4 pieces before waste.
    /// </summary>
    public const string Body =
        """
        WHAT IT IS FOR
        • Estimating how many floor or underlayment pieces you need for a room.
        • Budgeting material cost before you buy.
        • Visualizing run direction and rough piece layout on simple room shapes.

        WHAT IT IS NOT
        • Not connected to the User Parts List grid or Optimize buttons.
        • Not a substitute for QuareTro sheet-goods nesting or solid-wood planning.
        • Beta / experimental — counts are planning estimates, not shop cut diagrams.

        WHERE TO FIND IT
        Settings tab → Coverage Planner (left navigation, same level as Sheet stock).

        STEP BY STEP
        1. Room shape — Rectangle for a simple box; L-shape when one corner is notched; Two-rectangle combine when the room is two overlapping rectangles.
        2. Room length and width — always entered in feet (main rectangle for L-shape).
        3. L-notch — width and depth of the missing corner, in feet.
        4. Rect B (combine mode) — second rectangle size and offset, or drag it in the preview. Drag edits stay preview-only until you click Finalize (Apply to Fields). Discard Drag Preview cancels uncommitted moves.
        5. Material piece size — length and width of one full piece (e.g. underlayment roll section or plank pack). Fields follow your working units (inches or mm).
        6. Waste (%) — extra material for cuts, mistakes, and pattern waste.
        7. Price per piece ($) — optional; drives estimated material cost.
        8. Run direction — Lengthwise: material length runs with room length. Widthwise: material length runs with room width. Affects course layout.

        READING THE OUTPUT
        • Area — room square footage and one material piece area.
        • Pieces needed — base count plus waste; L-shape and combine modes use area-based math (ceiling of room area ÷ piece area).
        • Pattern — for rectangles: courses × pieces per course and approximate end cuts. For L-shape / combine: area-based note; course strip preview is for rectangles only.
        • Room footprint preview — scaled room with material grid overlaid.
        • Placement preview — row-by-row course strips (rectangle rooms only).

        PREVIEW COLORS
        • Blue — a full piece that fits without trimming.
        • Orange — piece shortened at the end of a course, or trimmed where the room boundary (L-notch or combined outline) cuts through a piece.

        TIPS
        • Start with a rectangle if you only need a ballpark buy count.
        • For odd floor plans, combine mode plus drag is faster than guessing offsets.
        • Add 5–10% waste for straight runs; more for diagonal or herringbone (not modeled here).
        • When metric display is on, material fields show mm; room size stays in feet.

        SEE ALSO
        • Help → Welcome / Overview — main cutlist workflow (Parts grid + Optimize).
        • ? button on the Coverage Planner tab for this summary.
        """;
}
