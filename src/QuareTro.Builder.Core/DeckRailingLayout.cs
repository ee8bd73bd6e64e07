namespace QuareTro.Builder.Core;

/// <summary>
/// Railing counts and plan geometry in inches, top-down as the deck preview draws it: origin at
/// the plan's top-left, X along the length, Y along the width downwards. Message is the whole
/// railing label when the result is invalid.
/// </summary>
public sealed record DeckRailingResult(
    bool IsValid,
    string? Message,
    int PostCount,
    int SpindleCount,
    double TotalRailFeet,
    double MaxClearBetweenSpindlesInches,
    double BalusterWidthInches,
    IReadOnlyList<DeckRailingPost> Posts,
    IReadOnlyList<DeckRailingSegment> Segments,
    IReadOnlyList<DeckRailingSpindleTick> SpindleTicks);

/// <summary>
/// Posts at both ends of each chosen side and between them at no more than the post spacing;
/// spindles between posts so no clear gap exceeds the maximum. A corner post shared by two
/// chosen sides counts once.
/// </summary>
public static class DeckRailingLayout
{
    public static DeckRailingResult Layout(DeckRailingInput input)
    {
        var error = Validate(input);
        if (error is not null)
            return new DeckRailingResult(false, error, 0, 0, 0, input.MaxClearBetweenSpindlesInches,
                input.BalusterWidthInches, [], [], []);

        var length = input.LengthFeet * 12.0;
        var width = input.WidthFeet * 12.0;
        // Each side runs from one corner to another; the normal points into the deck.
        var sides = new List<(double X1, double Y1, double X2, double Y2, double NormalX, double NormalY)>();
        if (input.Sides.LengthTop)
            sides.Add((0, 0, length, 0, 0, 1));
        if (input.Sides.LengthBottom)
            sides.Add((0, width, length, width, 0, -1));
        if (input.Sides.WidthLeft)
            sides.Add((0, 0, 0, width, 1, 0));
        if (input.Sides.WidthRight)
            sides.Add((length, 0, length, width, -1, 0));

        var clear = input.MaxClearBetweenSpindlesInches;
        var baluster = input.BalusterWidthInches;
        var posts = new List<DeckRailingPost>();
        var postKeys = new HashSet<(long, long)>();
        var segments = new List<DeckRailingSegment>();
        var ticks = new List<DeckRailingSpindleTick>();
        var spindles = 0;
        var railInches = 0.0;

        foreach (var (x1, y1, x2, y2, nx, ny) in sides)
        {
            var sideLength = Math.Abs(x2 - x1) + Math.Abs(y2 - y1);
            var dx = (x2 - x1) / sideLength;
            var dy = (y2 - y1) / sideLength;
            var spans = Math.Max(1, (int)Math.Ceiling(sideLength / (input.MaxPostSpacingFeet * 12.0) - 1e-9));
            var span = sideLength / spans;
            // The fewest spindles that keep every gap at or under the clear limit, e.g. a 64 in
            // span with 4 in clear and 1.5 in pickets needs 11.
            var perSpan = Math.Max(0, (int)Math.Ceiling((span - clear) / (baluster + clear) - 1e-9));
            var gap = (span - perSpan * baluster) / (perSpan + 1);

            segments.Add(new DeckRailingSegment(x1, y1, x2, y2));
            railInches += sideLength;
            spindles += perSpan * spans;

            for (var j = 0; j <= spans; j++)
            {
                var (px, py) = (x1 + dx * span * j, y1 + dy * span * j);
                if (postKeys.Add(((long)Math.Round(px * 100), (long)Math.Round(py * 100))))
                    posts.Add(new DeckRailingPost(px, py));
            }

            for (var j = 0; j < spans; j++)
            {
                for (var i = 0; i < perSpan; i++)
                {
                    var along = span * j + gap * (i + 1) + baluster * i + baluster / 2;
                    if (ticks.Count < BuilderInputLimits.MaxDiagramPlacements)
                        ticks.Add(new DeckRailingSpindleTick(x1 + dx * along, y1 + dy * along, nx, ny));
                }
            }
        }

        return new DeckRailingResult(true, null, posts.Count, spindles, railInches / 12.0, clear, baluster,
            posts, segments, ticks);
    }

    /// <summary>Chosen sides in plan words, e.g. "length top, width left, width right".</summary>
    public static string SidesSummary(DeckRailingSides sides)
    {
        var names = new List<string>();
        if (sides.LengthTop)
            names.Add("length top");
        if (sides.LengthBottom)
            names.Add("length bottom");
        if (sides.WidthLeft)
            names.Add("width left");
        if (sides.WidthRight)
            names.Add("width right");
        return names.Count == 0 ? "no sides" : string.Join(", ", names);
    }

    /// <summary>Tail of the deck order line, e.g. "railing 8 posts · 85 spindles".</summary>
    public static string OrderNote(int postCount, int spindleCount) =>
        $"railing {postCount} post{(postCount == 1 ? "" : "s")} · {spindleCount} spindle{(spindleCount == 1 ? "" : "s")}";

    private static string? Validate(DeckRailingInput input)
    {
        if (input.LengthFeet <= 0 || input.WidthFeet <= 0)
            return "Railing: enter deck length and width greater than zero.";
        if (BuilderInputLimits.ValidatePlanRectangle(input.LengthFeet, input.WidthFeet) is { } limit)
            return "Railing: " + limit;
        var s = input.Sides;
        if (!s.LengthTop && !s.LengthBottom && !s.WidthLeft && !s.WidthRight)
            return "Railing: select at least one side.";
        if (input.MaxPostSpacingFeet <= 0)
            return "Railing: enter a post spacing greater than zero.";
        if (input.MaxClearBetweenSpindlesInches <= 0)
            return "Railing: enter a max clear between spindles greater than zero.";
        if (input.BalusterWidthInches < 0)
            return "Railing: baluster width cannot be negative.";
        return null;
    }
}
