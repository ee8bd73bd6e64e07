namespace QuareTro.Builder.Core;

/// <summary>
/// Walls tab, even row: same-size openings with a clear gap between them, the row centred on the
/// wall so both end jambs are equal. Sizes in feet.
/// </summary>
public static class WallOpeningRowLayout
{
    public sealed record EvenRowInput(
        double WallLengthFeet,
        double WallHeightFeet,
        int Count,
        double OpeningWidthFeet,
        double OpeningHeightFeet,
        double SillHeightFeet,
        double ClearSpacingFeet);

    /// <summary>Error is null when the row fits; a count of 0 gives no openings and no error.</summary>
    public sealed record EvenRowResult(IReadOnlyList<WallOpening> Openings, string? Error);

    public static EvenRowResult TryBuildCenteredRow(EvenRowInput input)
    {
        var n = input.Count;
        if (n <= 0)
            return new EvenRowResult([], null);
        if (input.OpeningWidthFeet <= 0 || input.OpeningHeightFeet <= 0)
            return Fail("Enter opening width and height greater than zero.");
        if (input.SillHeightFeet + input.OpeningHeightFeet > input.WallHeightFeet + 0.001)
            return Fail($"Sill plus opening height ({(input.SillHeightFeet + input.OpeningHeightFeet):0.##}′) is above the {input.WallHeightFeet:0.#}′ wall.");

        var rowWidth = RowWidthFeet(n, input.OpeningWidthFeet, input.ClearSpacingFeet);
        if (rowWidth > input.WallLengthFeet + 0.001)
            return Fail($"The row of {n} openings is {rowWidth:0.##}′ wide, more than the {input.WallLengthFeet:0.#}′ wall.");

        var jamb = SymmetricJambFeet(input.WallLengthFeet, n, input.OpeningWidthFeet, input.ClearSpacingFeet);
        var openings = Enumerable.Range(0, n)
            .Select(i => WallOpening.FromFeet(
                jamb + i * (input.OpeningWidthFeet + input.ClearSpacingFeet),
                input.OpeningWidthFeet,
                input.SillHeightFeet,
                input.OpeningHeightFeet))
            .ToList();
        return new EvenRowResult(openings, null);
    }

    /// <summary>
    /// Wall left at each end of the centred row, clamped at zero when the row is wider than the
    /// wall; with no openings the whole wall counts.
    /// </summary>
    public static double SymmetricJambFeet(double wallLengthFeet, int count, double openingWidthFeet, double clearSpacingFeet) =>
        count <= 0
            ? wallLengthFeet
            : Math.Max(0, (wallLengthFeet - RowWidthFeet(count, openingWidthFeet, clearSpacingFeet)) / 2.0);

    /// <summary>
    /// One sentence, e.g. "Even row: 2 windows 3′×4′, sill 36″, 4′ apart, 5′ end jamb each side."
    /// </summary>
    public static string DescribeRow(EvenRowInput input, double endJambFeet)
    {
        if (input.Count <= 0)
            return "Even row: no openings.";

        var apart = input.Count > 1 ? $", {input.ClearSpacingFeet:0.##}′ apart" : string.Empty;
        return $"Even row: {input.Count} window{(input.Count == 1 ? "" : "s")} " +
            $"{input.OpeningWidthFeet:0.##}′×{input.OpeningHeightFeet:0.##}′, sill {input.SillHeightFeet * 12:0.#}″{apart}, " +
            $"{endJambFeet:0.##}′ end jamb each side.";
    }

    private static double RowWidthFeet(int count, double openingWidthFeet, double clearSpacingFeet) =>
        count * openingWidthFeet + (count - 1) * clearSpacingFeet;

    private static EvenRowResult Fail(string error) => new([], error);
}
