/*
 * Checks that every packing strategy returns layouts that can be cut. Each placed part must lie
 * inside its sheet's trimmed area and at least a kerf from every other part, and it may turn only
 * where rotation is allowed and it has no visible grain. Parts are built from a compact size
 * string and packed on one 48 × 96 sheet setup with optional in-house offcuts. AssertCuttable
 * checks every sheet of the result. The last tests pin down the solid-lumber and board optimizers
 * when a part is longer than any board.
 */
using System.Globalization;
using QuareTro.Models;
using QuareTro.Services;

namespace QuareTro.Tests;

public class LayoutFaultTests
{
    private const double Kerf = 0.125;
    /// <summary>
    /// Positions may miss by up to 1/64 in, and the tiny extra absorbs floating-point rounding at
    /// that limit.
    /// </summary>
    private const double Tol = 1.0 / 64 + 1e-9;

    /// <summary>Parts from "WxH WxH ...", ids p0, p1, ...</summary>
    private static List<Part> Parts(string sizes) => sizes.Split(' ').Select((s, i) =>
    {
        // Each token splits on x into width then height, read with the invariant culture so the
        // decimal point does not depend on the machine.
        var wh = s.Split('x');
        return new Part { Id = "p" + i, Width = double.Parse(wh[0], CultureInfo.InvariantCulture), Height = double.Parse(wh[1], CultureInfo.InvariantCulture) };
    }).ToList();

    /// <summary>
    /// Every placed part lies inside its sheet's usable area, keeps at least the kerf from every
    /// other part, and is turned (with its sizes swapped) only where rotation is allowed.
    /// </summary>
    private static void AssertCuttable(PackingResult r, List<Part> source, bool allowRotation)
    {
        var t = r.EdgeTrims;
        foreach (var sheet in r.Sheets)
        {
            // In-house sheets carry their own size, and the others fall back to the result's sheet
            // size.
            double w = sheet.CustomWidth ?? r.SheetWidth, h = sheet.CustomHeight ?? r.SheetHeight;
            var placed = sheet.PlacedParts;
            for (int i = 0; i < placed.Count; i++)
            {
                var a = placed[i];
                var o = source.Single(s => s.Id == a.Id);
                // Inside the usable area means the left and top edges sit at or past their trims,
                // and the right and bottom edges stop short of the sheet size minus their trims.
                Assert.True(a.X >= t.Left - Tol && a.Y >= t.Top - Tol && a.X + a.Width <= w - t.Right + Tol
                    && a.Y + a.Height <= h - t.Bottom + Tol, $"{a.Id} at ({a.X},{a.Y}) {a.Width}x{a.Height} leaves the usable {w}x{h} sheet");
                // A rotated part's width and height are the source's sizes swapped, and an
                // unrotated part keeps them as they are.
                Assert.Equal(a.Rotated ? (o.Height, o.Width) : (o.Width, o.Height), (a.Width, a.Height));
                Assert.False(a.Rotated && (!allowRotation || o.HasVisibleGrain), $"{a.Id} is turned");
                // Two parts are apart when, on at least one axis, one part's far edge plus a kerf
                // reaches no further than the other's near edge. Both orders are checked on X and
                // on Y.
                foreach (var b in placed.Skip(i + 1))
                    Assert.True(a.X + a.Width + Kerf <= b.X + Tol || b.X + b.Width + Kerf <= a.X + Tol
                        || a.Y + a.Height + Kerf <= b.Y + Tol || b.Y + b.Height + Kerf <= a.Y + Tol,
                        $"{a.Id} at ({a.X},{a.Y}) {a.Width}x{a.Height} and {b.Id} at ({b.X},{b.Y}) {b.Width}x{b.Height} are closer than the kerf");
            }
        }
    }

    private static PackingResult Optimize(List<Part> parts, CuttingStrategy? strategy, bool allowRotation = true,
        bool disableGaps = true, List<Sheet>? inHouse = null)
    {
        // With no strategy the config stays null and the optimizer runs its plain race. Otherwise
        // only strategy, rotation and gap setting are set, and the rest keep their defaults.
        var config = strategy is { } s ? new CutStrategyConfig
        { Strategy = s, AllowPartRotation = allowRotation, DisableNonGuillotineGaps = disableGaps } : null;
        // Parts are cloned, so the list the checks look sizes up in is not the one handed to the
        // optimizer. Sheets are 48 × 96 with a 0.25 trim.
        return PlywoodOptimizer.OptimizeMultiStrategy(parts.Select(p => p.Clone()).ToList(), 48, 96, Kerf, 0.25,
            allowRotation: allowRotation, config: config!, inHouseSheets: inHouse!);
    }

    /// <summary>No config (the plain race), then each strategy through a config.</summary>
    public static TheoryData<CuttingStrategy?> Strategies() =>
        new(Enum.GetValues<CuttingStrategy>().Select(s => (CuttingStrategy?)s).Prepend(null));

    [Theory]
    [MemberData(nameof(Strategies))]
    public void EveryStrategyKeepsAMixedJobCuttable(CuttingStrategy? strategy)
    {
        // Ten mixed sizes, with p2 marked as grained so it must not turn, plus one 30 × 60
        // in-house sheet.
        var parts = Parts("23.5x30 23.5x30 15x30 35x40 10x10 20x50 11x52 30x5 6x70 4x11");
        parts[2].HasVisibleGrain = true;
        var inHouse = new List<Sheet> { new Sheet { CustomWidth = 30, CustomHeight = 60 } };

        var r = Optimize(parts, strategy, inHouse: inHouse);

        // The placed and unplaced counts must add up to the ten parts.
        Assert.Equal(parts.Count, r.Sheets.Sum(s => s.PlacedParts.Count) + r.UnplacedParts.Count);
        AssertCuttable(r, parts, allowRotation: true);
    }

    [Fact]
    public void CrosscutFirstTurnsOffcutsAndPartsWithTheSheet()
    {
        var parts = Parts("25x20 25x20 35x40 15x30");
        // With rotation off, the 30 × 60 in-house sheet must take exactly two of the parts.
        var r = Optimize(parts, CuttingStrategy.CrosscutFirstThenRip, allowRotation: false,
            inHouse: new List<Sheet> { new Sheet { CustomWidth = 30, CustomHeight = 60 } });

        Assert.Empty(r.UnplacedParts);
        Assert.Equal(2, r.Sheets.Single(s => s.IsInHouse).PlacedParts.Count);
        AssertCuttable(r, parts, allowRotation: false);
    }

    [Theory]
    // A shelf grown by a taller later part must push its bottom strip down.
    [InlineData(CuttingStrategy.SmartAuto, true, "35x40 20x50 11x52 30x5")]
    // A part placed in the bottom strip continues the shelf/column; the strip's own leftovers
    // must not be handed out again, nor the empty shelf line that a failed new shelf left in it.
    [InlineData(CuttingStrategy.SmartAuto, false, "24.82x11.97 24.5x11.82 45.88x58.8 12.09x22.58 14.09x6.9 41.46x4.13")]
    [InlineData(CuttingStrategy.SmartAuto, false, "19.87x14.99 30.63x17.25 19.82x30.04 41.5x65.13 13.89x73.97 32.79x37.94 7.17x73.93 19.89x28.24 37.38x38.98 13.75x67.94 23.28x19.3 19.69x41.84")]
    [InlineData(CuttingStrategy.RipFirstThenCrosscut, false, "18.89x22.08 4.44x11.37 16.95x14.33 6.78x70.45 24.29x25.92 27.73x51.63 20.96x14.99 32.79x34.27 22.99x45.31 41.87x7.1 5.82x77.45 29.05x76.96 4.31x10.35 30.32x14.82 2.35x59.04 16.81x6.63")]
    // MaxRects keeps the kerf left of and above each placed part.
    [InlineData(CuttingStrategy.CncNesting, true, "10.51x3.76 2.78x77.29 41.43x19.84 32.69x59.25 7.59x30.29 8.4x69.44 11.18x58.04 22.55x61.71 38.7x22.36 5.86x5.6 30.54x14.76 40.41x71.68 3.49x58.93 15.88x74.5 30.65x20.18 24.62x52.87")]
    public void PackersKeepPartsApart(CuttingStrategy strategy, bool disableGaps, string sizes)
    {
        var parts = Parts(sizes);
        // Rotation is off in every case here, so any turned part fails the check as well as any
        // overlap or overrun.
        AssertCuttable(Optimize(parts, strategy, allowRotation: false, disableGaps: disableGaps), parts, allowRotation: false);
    }

    [Fact]
    public void SolidLumberChoosesTheBoardWidthWithTheEdgeTrims()
    {
        var leg = new Part { Id = "Leg", Width = 1.75, Height = 28, MaterialSpecies = "Walnut" };

        // The 1.75 in leg, with 0.25 extra width and 0.125 edge trims, ends up on a single 3 in
        // wide board.
        var r = SolidLumberOptimizer.OptimizeLinear(new List<Part> { leg }, Kerf,
            requirements: new SolidLumberOptimizer.StockRequirements { ExtraWidth = 0.25, EdgeTrim = 0.125 });

        Assert.Empty(r.UnplacedParts);
        Assert.Equal(3, Assert.Single(r.Brackets).Width);
    }

    [Fact]
    public void SolidLumberOnGivenStockTooLongPartStartsNoNewRow()
    {
        var parts = new List<Part>
        {
            new() { Id = "A", Width = 2, Height = 50 },
            new() { Id = "TooLong", Width = 1, Height = 97 },
            new() { Id = "C", Width = 2, Height = 40 },
        };

        // With one 4 × 96 board and no start trim, A and C sit end to end at 0 and 50.125. The 97
        // in part is left unplaced rather than starting a row.
        var r = SolidLumberOptimizer.OptimizeLinear(parts, Kerf,
            stock: new List<SolidLumberOptimizer.StockBoard> { new() { Width = 4, Length = 96, Qty = 1 } });

        Assert.Equal(new[] { 0, 50.125 }, r.Brackets.Single().Boards.Single().PlacedParts.Select(p => p.X));
        Assert.Equal("TooLong", Assert.Single(r.UnplacedParts).Id);
    }

    [Fact]
    public void WoodCutV2TooLongPartStartsNoNewRow()
    {
        var parts = new List<WoodCutOptimizerV2.CutPart>
        {
            new() { PartName = "A", Width = 2, Length = 50 },
            new() { PartName = "TooLong", Width = 1, Length = 97 },
            new() { PartName = "C", Width = 2, Length = 40 }
        };
        // Two boards are offered, yet only one layout comes back, because the 97 in part does not
        // open the second board.
        var boards = new List<WoodCutOptimizerV2.StockBoard> { new() { Width = 4, Length = 96 }, new() { Width = 4, Length = 96 } };

        var output = new WoodCutOptimizerV2(Kerf).OptimizeCuts(parts, boards);

        Assert.Equal(2, Assert.Single(output.Layouts).Placements.Count);
        Assert.Equal("TooLong", Assert.Single(output.UnplacedParts).PartName);
    }
}
