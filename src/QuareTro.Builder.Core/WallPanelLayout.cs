/*
 * Lays sheet goods over a rectangular wall with rectangular openings and counts the sheets needed.
 * Layout converts the wall size to inches and checks it and the openings. It then splits the
 * height into courses one sheet tall, splits each course into slices at opening tops and bottoms,
 * and splits each slice into solid runs between openings. Each run is filled left to right with
 * module-width pieces, odd courses starting with a stagger stub. Piece counts, a stock count from
 * PanelStockCounter and a waste factor fill the result. Garage helpers build full-height door
 * openings in feet, and every failure returns Empty with a message.
 */
namespace QuareTro.Builder.Core;

/// <summary>Sheets are 96×48, 120×48, or 144×48 inches; layout can stagger seams per course (classic brick bond).</summary>
public sealed record WallLayoutResult(
    double WallLengthInches,
    double WallHeightInches,
    IReadOnlyList<PanelPlacement> Placements,
    IReadOnlyList<WallOpening> Openings,
    int SolidStripCount,
    int CourseCount,
    int BaseSheetCount,
    int StockSheetCount,
    int SheetsWithWaste,
    double WastePercent,
    bool IsValid,
    string? Message);

/// <summary>
/// Orthogonal sheet layout: full sheets from the stock module preserve physical face dimensions;
/// openings force cuts. Courses stack up the wall face; the hang direction picks which sheet side runs along the wall.
/// When <see cref="WallLayoutInput.AlternateCourseOffsetInches"/> &gt; 0 (default ~half sheet length),
/// alternate courses step seams sideways so joints do not line up vertically.
/// </summary>
public static class WallPanelLayout
{
    /// <summary>
    /// Returns (long, short): 4x10 is 120×48, 4x12 is 144×48, and anything else is 96×48.
    /// </summary>
    public static (double LongInches, double ShortInches) StockInches(PanelStockPreset stock) =>
        stock switch
        {
            PanelStockPreset.Size4x10 => (120, 48),
            PanelStockPreset.Size4x12 => (144, 48),
            _ => (96, 48)
        };

    /// <summary>
    /// Half the side that runs along the wall: horizontal 4x8 gives 48, vertical 4x8 gives 24.
    /// </summary>
    public static double DefaultStaggerInches(PanelStockPreset stock, PanelHangDirection direction)
    {
        var (longSide, shortSide) = StockInches(stock);
        return (direction == PanelHangDirection.Horizontal ? longSide : shortSide) / 2.0;
    }

    /// <summary>
    /// A 26 ft wall with two 10 ft doors leaves (26 − 20) / 2 = 3 ft each side, so the doors span
    /// 3–13 ft and 13–23 ft.
    /// </summary>
    public static IReadOnlyList<WallOpening> GarageTwoTenFootDoors(double wallHeightFeet) =>
        GarageDoubleDoors(26.0, wallHeightFeet, 10.0);

    /// <summary>Symmetric door pair centered on the wall, sized to the job wall length.</summary>
    public static IReadOnlyList<WallOpening> GarageDoubleDoors(
        double wallLengthFeet,
        double wallHeightFeet,
        double doorWidthFeet = 10.0)
    {
        // The two doors meet at the centre with no gap between them. A 24 ft wall gives a 2 ft
        // gap, so the doors span 2–12 ft and 12–22 ft, each from the floor to the full wall
        // height.
        var gapFeet = (wallLengthFeet - doorWidthFeet - doorWidthFeet) / 2.0;
        var leftFeet = gapFeet;
        var rightFeet = gapFeet + doorWidthFeet;
        return
        [
            WallOpening.FromFeet(leftFeet, doorWidthFeet, 0, wallHeightFeet),
            WallOpening.FromFeet(rightFeet, doorWidthFeet, 0, wallHeightFeet)
        ];
    }

    /// <summary>One centered door for single-door garages.</summary>
    public static IReadOnlyList<WallOpening> GarageSingleDoorCentered(
        double wallLengthFeet,
        double wallHeightFeet,
        double doorWidthFeet) =>
        [
            WallOpening.FromFeet(
                (wallLengthFeet - doorWidthFeet) / 2.0,
                doorWidthFeet,
                0,
                wallHeightFeet)
        ];

    /// <summary>Garage preview openings by door count: none, one centered door, or a centered pair.</summary>
    public static IReadOnlyList<WallOpening> GarageOpenings(
        double wallLengthFeet,
        double wallHeightFeet,
        double doorWidthFeet,
        int doorCount) =>
        doorCount switch
        {
            <= 0 => Array.Empty<WallOpening>(),
            1 => GarageSingleDoorCentered(wallLengthFeet, wallHeightFeet, doorWidthFeet),
            _ => GarageDoubleDoors(wallLengthFeet, wallHeightFeet, doorWidthFeet)
        };

    /// <summary>
    /// One door needs 0.5 ft beyond its width and two need 1 ft beyond both, so 10 ft doors need
    /// 10.5 ft or 21 ft.
    /// </summary>
    public static double MinGarageWallLengthFeet(double doorWidthFeet = 10.0, int doorCount = 2) =>
        doorCount switch
        {
            <= 0 => 0.0,
            1 => doorWidthFeet + 0.5,
            _ => doorWidthFeet + doorWidthFeet + 1.0
        };

    /// <summary>
    /// Wall left on each side of the door group, clamped at 0. A 24 ft wall with two 10 ft doors
    /// gives 2 ft; with no doors it returns the whole length.
    /// </summary>
    public static double SymmetricJambFeet(double wallLengthFeet, double doorWidthFeet, int doorCount = 2) =>
        doorCount switch
        {
            <= 0 => wallLengthFeet,
            1 => Math.Max(0, (wallLengthFeet - doorWidthFeet) / 2.0),
            _ => Math.Max(0, (wallLengthFeet - doorWidthFeet - doorWidthFeet) / 2.0)
        };

    public static WallLayoutResult Layout(WallLayoutInput input, double wastePercent = 0) =>
        Layout(input, wastePercent, StockInches(input.Stock));

    /// <summary>
    /// The module may differ from input.Stock, but the stock count below still uses input.Stock.
    /// </summary>
    public static WallLayoutResult Layout(WallLayoutInput input, double wastePercent, (double ModuleLong, double ModuleShort) module)
    {
        var (moduleLong, moduleShort) = module;
        // Negative sizes clamp to zero so they fail the check that follows.
        var wallRunIn = Math.Max(0, input.WallLengthFeet * 12.0);
        var wallCrossIn = Math.Max(0, input.WallHeightFeet * 12.0);

        if (wallRunIn <= 0 || wallCrossIn <= 0)
            return Empty("Enter wall length and height greater than zero.");

        var wallRunFt = wallRunIn / 12.0;
        var wallCrossFt = wallCrossIn / 12.0;
        // The height is checked with the same plan-feet limit, under the face-dimension label.
        var limitMessage = BuilderInputLimits.ValidatePlanFeet(wallRunFt, "Length")
            ?? BuilderInputLimits.ValidatePlanFeet(wallCrossFt, "Width or face dimension");
        if (limitMessage is not null)
            return Empty(limitMessage);

        // Null means at least one opening lies more than 0.01 in outside the wall.
        var openings = NormalizeOpenings(input.Openings, wallRunIn, wallCrossIn);
        if (openings is null)
            return Empty("One or more openings extend outside the wall. Check size and position.");

        // Horizontal puts the long side along the wall: 4x8 horizontal gives 96 across and 48 up.
        var panelAlongX = input.Direction == PanelHangDirection.Horizontal ? moduleLong : moduleShort;
        var panelAlongY = input.Direction == PanelHangDirection.Horizontal ? moduleShort : moduleLong;
        if (panelAlongX <= 0 || panelAlongY <= 0)
            return Empty("Invalid panel size.");

        // A negative offset becomes 0. An offset at or above the piece width turns staggering off,
        // because such a stub would be a whole sheet wide.
        var offset = Math.Max(0, input.AlternateCourseOffsetInches);
        if (offset >= panelAlongX - 0.01)
            offset = 0;

        // A 9 ft wall (108 in) with 48 in courses gives ceil(2.25) = 3 courses.
        var courseCount = (int)Math.Ceiling(wallCrossIn / panelAlongY);
        var placements = new List<PanelPlacement>();
        var baseSheetCount = 0;
        // Keys are run start and width in tenths of an inch, so identical runs in different
        // courses count once toward SolidStripCount.
        var solidStrips = new HashSet<(int A, int B)>();

        for (var courseIdx = 0; courseIdx < courseCount; courseIdx++)
        {
            var bandBottom = courseIdx * panelAlongY;
            // The top course is clamped to the wall: the third course of a 108 in wall spans
            // 96–108.
            var bandMax = bandBottom + Math.Min(panelAlongY, wallCrossIn - bandBottom);

            // A band 0–48 with a window spanning 36–84 yields slices 0–36 and 36–48.
            foreach (var (sliceStart, sliceEnd) in VerticalSlicesWithinBand(bandBottom, bandMax, openings))
            {
                var stripThickness = sliceEnd - sliceStart;
                if (stripThickness <= 0.01)
                    continue;

                foreach (var (runStart, runWidth) in SolidRunsAlongWall(
                             wallRunIn, sliceStart, sliceEnd, openings))
                {
                    if (runWidth <= 0.01)
                        continue;

                    solidStrips.Add(((int)Math.Round(runStart * 10.0), (int)Math.Round(runWidth * 10.0)));

                    // Only odd courses (the second, fourth and so on) are staggered, and the
                    // stagger restarts in every run, including runs right of an opening.
                    var useStaggeredCourse = courseIdx % 2 == 1 && offset > 0.01;
                    var slideOffset = 0.0;

                    if (useStaggeredCourse)
                    {
                        // Run 200 with offset 48 and a 96 module: stub 0–48, full piece 48–144,
                        // trimmed piece 144–200.
                        var stub = Math.Min(offset, runWidth);

                        if (stub > 0.01)
                        {
                            TrackPlacement(
                                placements,
                                new PanelPlacement(runStart + slideOffset, sliceStart, stub, stripThickness, true),
                                ref baseSheetCount);
                            slideOffset += stub;
                        }
                    }

                    // The 0.01 tolerance stops floating-point error from adding a sliver piece at
                    // the run end.
                    while (slideOffset < runWidth - 0.01)
                    {
                        var pieceWidth = Math.Min(panelAlongX, runWidth - slideOffset);
                        // Only a shortfall along the wall marks a piece trimmed; pieces cut
                        // shorter in height by slices or the top course are not flagged here.
                        var isTrimmed = pieceWidth < panelAlongX - 0.01;

                        TrackPlacement(
                            placements,
                            new PanelPlacement(
                                runStart + slideOffset,
                                sliceStart,
                                pieceWidth,
                                stripThickness,
                                isTrimmed),
                            ref baseSheetCount);

                        slideOffset += panelAlongX;
                    }
                }
            }
        }

        // With no openings the wall always gets pieces, so only openings can leave the count at
        // zero.
        if (baseSheetCount == 0 && openings.Count > 0)
            return Empty("No panel area left — openings cover the entire wall face.");

        var stockCount = PanelStockCounter.CountSheets(placements, input.Stock, input.Direction);
        var multiplier = 1.0 + Math.Max(0, wastePercent) / 100.0;
        // Waste applies to the piece count, not the stock count: 13 pieces at 10% gives ceil(14.3)
        // = 15.
        var withWaste = (int)Math.Ceiling(baseSheetCount * multiplier);

        return new WallLayoutResult(
            wallRunIn,
            wallCrossIn,
            placements.Take(BuilderInputLimits.MaxDiagramPlacements).ToList(),
            openings,
            solidStrips.Count,
            courseCount,
            baseSheetCount,
            stockCount,
            withWaste,
            wastePercent,
            true,
            null);
    }

    /// <summary>
    /// Null or empty input gives an empty list, zero-size openings are dropped, and a single
    /// out-of-bounds opening makes the whole result null.
    /// </summary>
    private static List<WallOpening>? NormalizeOpenings(
        IReadOnlyList<WallOpening>? openings,
        double wallRunIn,
        double wallCrossIn)
    {
        if (openings is null || openings.Count == 0)
            return [];

        var list = new List<WallOpening>();
        foreach (var o in openings)
        {
            if (o.WidthInches <= 0 || o.HeightInches <= 0)
                continue;

            if (o.LeftInches < -0.01 || o.BottomInches < -0.01 ||
                o.RightInches > wallRunIn + 0.01 || o.TopInches > wallCrossIn + 0.01)
                return null;

            list.Add(o);
        }

        return list;
    }

    private static IEnumerable<(double Start, double End)> VerticalSlicesWithinBand(
        double bandMin,
        double bandMax,
        IReadOnlyList<WallOpening> openings)
    {
        // The SortedSet removes duplicate break heights and keeps them in ascending order.
        var breaks = new SortedSet<double>
        {
            bandMin,
            bandMax
        };

        foreach (var o in openings)
        {
            if (!VerticalBandsOverlap(o.BottomInches, o.TopInches, bandMin, bandMax))
                continue;

            // An edge is a break only if it lies more than 0.01 in inside the band; edges on the
            // band boundary are already present.
            if (o.BottomInches > bandMin + 0.01 && o.BottomInches < bandMax - 0.01)
                breaks.Add(o.BottomInches);
            if (o.TopInches > bandMin + 0.01 && o.TopInches < bandMax - 0.01)
                breaks.Add(o.TopInches);
        }

        var ordered = breaks.ToList();
        for (var i = 0; i < ordered.Count - 1; i++)
            yield return (ordered[i], ordered[i + 1]);
    }

    /// <summary>
    /// bandMin and bandMax here are one slice, so every opening overlapping it removes its full
    /// width.
    /// </summary>
    private static List<(double Start, double Width)> SolidRunsAlongWall(
        double wallRunIn,
        double bandMin,
        double bandMax,
        IReadOnlyList<WallOpening> openings)
    {
        var intervals = new List<(double Start, double End)> { (0, wallRunIn) };

        foreach (var o in openings)
        {
            if (!VerticalBandsOverlap(o.BottomInches, o.TopInches, bandMin, bandMax))
                continue;

            // A 288 in wall with doors at 24–144 and 144–264 leaves runs 0–24 and 264–288.
            intervals = SubtractX(intervals, o.LeftInches, o.RightInches);
        }

        return intervals
            .Select(i => (i.Start, Width: i.End - i.Start))
            .Where(t => t.Width > 0.01)
            .ToList();
    }

    /// <summary>
    /// The overlap must exceed 0.01 in, so a door top at 96 does not touch a band spanning 96–108.
    /// </summary>
    private static bool VerticalBandsOverlap(double aMin, double aMax, double bMin, double bMax) =>
        aMin < bMax - 0.01 && aMax > bMin + 0.01;

    private static List<(double Start, double End)> SubtractX(
        List<(double Start, double End)> intervals,
        double cutStart,
        double cutEnd)
    {
        var result = new List<(double Start, double End)>();
        foreach (var (start, end) in intervals)
        {
            // An interval the cut misses is kept whole. An interval the cut covers entirely adds
            // nothing, and a partial cut keeps the left and/or right remainder.
            if (cutEnd <= start + 0.01 || cutStart >= end - 0.01)
            {
                result.Add((start, end));
                continue;
            }

            if (cutStart > start + 0.01)
                result.Add((start, cutStart));
            if (cutEnd < end - 0.01)
                result.Add((cutEnd, end));
        }

        return result;
    }

    private static void TrackPlacement(
        List<PanelPlacement> placements,
        PanelPlacement placement,
        ref int baseSheetCount)
    {
        // Counts every piece, stubs and trimmed pieces included, so BaseSheetCount is pieces
        // placed rather than stock sheets.
        baseSheetCount++;
        // Every piece is kept for the stock count; the result stores only the first 800 for the
        // diagram.
        placements.Add(placement);
    }

    /// <summary>
    /// Zero sizes and counts with IsValid false; the message says why.
    /// </summary>
    internal static WallLayoutResult Empty(string message) => new(
        0, 0, Array.Empty<PanelPlacement>(), Array.Empty<WallOpening>(), 0, 0, 0, 0, 0, 0, false, message);
}
