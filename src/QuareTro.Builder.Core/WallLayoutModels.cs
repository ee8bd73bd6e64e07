namespace QuareTro.Builder.Core;

/// <summary>
/// One piece on a layout, in inches: X from the left end of the face, Y from the floor (or bottom
/// edge) up to the piece's bottom. IsCut marks a piece trimmed in width, a stagger stub, or a piece
/// cut along a sloped edge; pieces short only in height keep IsCut false.
/// </summary>
public sealed record PanelPlacement(
    double XInches,
    double YInches,
    double WidthInches,
    double HeightInches,
    bool IsCut);

/// <summary>
/// A rectangular opening in a wall face, in inches: Left from the wall's left end, Bottom from the
/// floor up (0 for a door, the sill height for a window).
/// </summary>
public sealed record WallOpening(
    double LeftInches,
    double BottomInches,
    double WidthInches,
    double HeightInches)
{
    public double RightInches => LeftInches + WidthInches;

    /// <summary>Top edge measured from the floor.</summary>
    public double TopInches => BottomInches + HeightInches;

    /// <summary>Builds an opening from feet: left edge, width, bottom (sill) height and height.</summary>
    public static WallOpening FromFeet(double leftFeet, double widthFeet, double bottomFeet, double heightFeet) =>
        new(leftFeet * 12.0, bottomFeet * 12.0, widthFeet * 12.0, heightFeet * 12.0);

    /// <summary>
    /// True when the two rectangles share area; edges within 0.01 inch only touch, so a second
    /// opening that starts exactly where the first one ends does not overlap it.
    /// </summary>
    public bool Overlaps(WallOpening other) =>
        LeftInches < other.RightInches - 0.01 && RightInches > other.LeftInches + 0.01 &&
        BottomInches < other.TopInches - 0.01 && TopInches > other.BottomInches + 0.01;
}

/// <summary>
/// A face to sheet, in feet: walls, and also floors, decks and roof faces, whose width or slope
/// goes in WallHeightFeet. Openings may be null for a plain face.
/// </summary>
public sealed record WallLayoutInput(
    double WallLengthFeet,
    double WallHeightFeet,
    PanelStockPreset Stock,
    PanelHangDirection Direction,
    double AlternateCourseOffsetInches,
    IReadOnlyList<WallOpening>? Openings);
