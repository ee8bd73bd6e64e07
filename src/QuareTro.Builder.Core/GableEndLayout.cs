namespace QuareTro.Builder.Core;

/// <summary>
/// Gable triangle above a wall, in inches: base width, rise from eave to ridge, and the eave height
/// above the floor where the triangle starts.
/// </summary>
public sealed record GableLayoutInput(
    double BaseWidthInches,
    double RidgeHeightInches,
    double EaveHeightInches,
    PanelStockPreset Stock,
    PanelHangDirection Direction,
    double AlternateCourseOffsetInches);

/// <summary>
/// RidgeHeightInches is the rise above the eave. Placements use floor-based Y like the wall below;
/// BaseSheetCount is the piece count, StockSheetCount the stock sheets they nest into.
/// </summary>
public sealed record GableLayoutResult(
    double BaseWidthInches,
    double RidgeHeightInches,
    double EaveHeightInches,
    IReadOnlyList<PanelPlacement> Placements,
    int BaseSheetCount,
    int StockSheetCount,
    bool IsValid,
    string? Message);

/// <summary>
/// Sheets the gable triangle in courses from the eave up: each course covers the triangle's width
/// at the course bottom, centred under the ridge, with the same stagger rule as wall courses.
/// Pieces reaching past a sloped edge are marked cut.
/// </summary>
public static class GableEndLayout
{
    public static GableLayoutResult Layout(GableLayoutInput input)
    {
        var width = input.BaseWidthInches;
        var rise = input.RidgeHeightInches;
        if (width <= 0)
            return Invalid(input, "Enter a gable width greater than zero.");
        if (rise < 0 || input.EaveHeightInches < 0)
            return Invalid(input, "Gable rise and eave height cannot be negative.");

        var limitMessage = BuilderInputLimits.ValidatePlanFeet(width / 12.0, "Gable width")
            ?? BuilderInputLimits.ValidatePlanFeet(rise / 12.0, "Gable rise");
        if (limitMessage is not null)
            return Invalid(input, limitMessage);

        var (alongX, alongY) = PanelStockCounter.OrientedSheet(input.Stock, input.Direction);
        var placements = new List<PanelPlacement>();
        var count = LayCourses(
            placements,
            rise,
            input.EaveHeightInches,
            alongX,
            alongY,
            input.AlternateCourseOffsetInches,
            y => (width * y / (2 * rise), width - width * y / (2 * rise)));
        var stock = PanelStockCounter.CountSheets(placements, input.Stock, input.Direction);
        return new GableLayoutResult(width, rise, input.EaveHeightInches, placements, count, stock, true, null);
    }

    /// <summary>
    /// Lays courses inside a sloped outline of the given rise; spanAt gives the covered X range at a
    /// height above the outline's bottom. Returns the piece count; at most 800 pieces are stored.
    /// </summary>
    internal static int LayCourses(
        List<PanelPlacement> placements,
        double riseInches,
        double bottomInches,
        double alongX,
        double alongY,
        double courseOffsetInches,
        Func<double, (double Left, double Right)> spanAt)
    {
        var offset = Math.Max(0, courseOffsetInches);
        if (offset >= alongX - 0.01)
            offset = 0;

        var count = 0;
        for (var course = 0; course * alongY < riseInches - 0.01; course++)
        {
            var bandBottom = course * alongY;
            var bandTop = Math.Min(bandBottom + alongY, riseInches);
            var (left, right) = spanAt(bandBottom);
            var (topLeft, topRight) = spanAt(bandTop);
            var run = right - left;
            var staggered = course % 2 == 1 && offset > 0.01;

            for (var slide = 0.0; slide < run - 0.01;)
            {
                var pieceWidth = staggered && slide == 0 ? Math.Min(offset, run) : Math.Min(alongX, run - slide);
                var x = left + slide;
                var isCut = pieceWidth < alongX - 0.01 || x < topLeft - 0.01 || x + pieceWidth > topRight + 0.01;
                count++;
                if (placements.Count < BuilderInputLimits.MaxDiagramPlacements)
                    placements.Add(new PanelPlacement(x, bottomInches + bandBottom, pieceWidth, bandTop - bandBottom, isCut));
                slide += pieceWidth;
            }
        }

        return count;
    }

    private static GableLayoutResult Invalid(GableLayoutInput input, string message) => new(
        input.BaseWidthInches, 0, input.EaveHeightInches, Array.Empty<PanelPlacement>(), 0, 0, false, message);
}
