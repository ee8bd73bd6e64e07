/*
 * Runs each Builder tab's calculation end to end and checks the sheet counts, positions and order
 * lines. The tabs covered are the garage front, a custom wall with a window row, floor
 * underlayment, deck boards with railing, a gable roof and a shed. Several expected counts come
 * from rounding a base count up after a 10 percent waste allowance, and these are traced next to
 * the assertions.
 */
using QuareTro.Builder.Core;

namespace QuareTro.Tests;

/// <summary>Each Builder tab's calculation, with the inputs MainWindow passes.</summary>
public class BuilderTabTests
{
    [Fact]
    public void GarageFrontWithTwoDoorsAndGableNestsWallAndGableStock()
    {
        const PanelStockPreset stock = PanelStockPreset.Size4x8;
        // The default stagger is computed once and passed to both the wall and the gable, so their
        // courses are laid alike.
        var stagger = WallPanelLayout.DefaultStaggerInches(stock, PanelHangDirection.Horizontal);
        var wall = WallPanelLayout.Layout(new WallLayoutInput(24, 8, stock, PanelHangDirection.Horizontal, stagger,
            WallPanelLayout.GarageOpenings(24, 8, 9, 2)), 0);
        var pitch = RoofPitch.Common6;
        // A 6-in-12 pitch over half of the 288 in span rises 144 × 6 / 12 = 72 in. The 96 in
        // argument matches the wall height the gable starts above, as the minimum Y check
        // confirms.
        var gable = GableEndLayout.Layout(new GableLayoutInput(288, pitch.RidgeHeightInches(288), 96, stock,
            PanelHangDirection.Horizontal, stagger));

        // The combined count nests wall and gable pieces together, and here it equals 2 + 4.
        var total = GarageSheathingOrder.StockSheetCount(wall, gable, stock, PanelHangDirection.Horizontal);

        // Two 3 ft jambs, two courses: four 36×48 pieces from 2 sheets.
        Assert.Equal((4, 2), (wall.BaseSheetCount, wall.StockSheetCount));
        // 72 in rise: a 288 in course of three sheets, then a 96 in course of two stagger pieces.
        Assert.Equal((72d, 5, 4), (gable.RidgeHeightInches, gable.BaseSheetCount, gable.StockSheetCount));
        Assert.Equal(96, gable.Placements.Min(p => p.YInches));
        Assert.Equal(6, total);
        // The order adds 10 percent and rounds up: 6 × 1.1 = 6.6 gives 7 sheets.
        Assert.Equal("7 sheets · 4×8 · 1/2\" plywood sheathing (CDX) · wall",
            PanelCatalog.OrderLine((int)Math.Ceiling(total * 1.1), stock, PanelMaterial.SheathingPlywoodHalfInch));
    }

    [Fact]
    public void CustomWallWithEvenWindowRowCutsAroundTheOpenings()
    {
        var row = new WallOpeningRowLayout.EvenRowInput(20, 8, 2, 3, 4, 36 / 12d, 4);
        // The row is 2 × 3 + 4 = 10 ft wide, leaving (20 − 10) / 2 = 5 ft at each end.
        var openings = WallOpeningRowLayout.TryBuildCenteredRow(row).Openings;
        var jamb = WallOpeningRowLayout.SymmetricJambFeet(20, 2, 3, 4);

        var layout = WallPanelLayout.Layout(new WallLayoutInput(20, 8, PanelCatalog.StockFromIndex(0),
            PanelHangDirection.Horizontal, 48, openings), 10);

        // The first window starts 5 ft = 60 in from the left. The second starts at 60 + 36 + 48 =
        // 144 in, past the first window's width and the 4 ft gap. A 36 in sill plus the 48 in
        // height gives the 84 in top.
        Assert.Equal([60d, 144d], openings.Select(o => o.LeftInches));
        Assert.Equal((36d, 84d), (openings[0].BottomInches, openings[0].TopInches));
        Assert.Equal("Even row: 2 windows 3′×4′, sill 36″, 4′ apart, 5′ end jamb each side.",
            WallOpeningRowLayout.DescribeRow(row, jamb));
        // 16 is 14 × 1.1 = 15.4 rounded up.
        Assert.Equal((14, 16, 5), (layout.BaseSheetCount, layout.SheetsWithWaste, layout.StockSheetCount));
    }

    [Fact]
    public void FloorUnderlaymentStaggersCourses()
    {
        var stock = PanelCatalog.StockFromIndex(0);
        var material = PanelCatalog.FloorMaterialFromIndex(0);
        var layout = WallPanelLayout.Layout(FloorUnderlayLayout.Input(12, 12, stock, PanelHangDirection.Horizontal,
            WallPanelLayout.DefaultStaggerInches(stock, PanelHangDirection.Horizontal), true), 10);

        // A 12 ft floor takes three 4 ft courses. The 6 base sheets become 7 with waste, since 6.6
        // rounds up.
        Assert.Equal((3, 6, 7), (layout.CourseCount, layout.BaseSheetCount, layout.SheetsWithWaste));
        Assert.Equal("7 sheets · 4×8 · Foam/fiber floor underlayment · floor underlayment",
            PanelCatalog.FloorOrderLine(layout.SheetsWithWaste, stock, material));
    }

    [Fact]
    public void DeckBoardsWithRailingOnThreeSides()
    {
        // The 67 base boards become 74 with waste: 67 × 1.1 = 73.7, rounded up.
        var boards = DeckSurfaceLayout.Layout(16, 12, DeckBoardPreset.TwoBySixx8, PanelHangDirection.Horizontal, true, 10, 5.5);
        var sides = new DeckRailingSides(true, false, true, true);
        // The side flags run top, bottom, left, right, as the summary text below shows, so only
        // the bottom has no railing.
        var railing = DeckRailingLayout.Layout(new DeckRailingInput(16, 12, sides, 6, 4, 1.5));

        // 27 courses of 5.5 in: 14 of two boards, 13 staggered of three.
        Assert.Equal((67, 74), (boards.BaseSheetCount, boards.SheetsWithWaste));
        // Top: 3 spans of 64 in × 11 spindles; sides: 2 spans of 72 in × 13; two corner posts shared.
        Assert.Equal((8, 85, 40d), (railing.PostCount, railing.SpindleCount, railing.TotalRailFeet));
        // There is one tick per spindle. One tick sits on the left edge at X 0 with a normal X of
        // 1. The 40 ft of rail is the 16 ft top plus the two 12 ft sides.
        Assert.Equal(85, railing.SpindleTicks.Count);
        Assert.Contains(railing.SpindleTicks, t => t.XInches == 0 && t.NormalX == 1);
        Assert.Equal("length top, width left, width right", DeckRailingLayout.SidesSummary(sides));
        Assert.Equal("railing 8 posts · 85 spindles", DeckRailingLayout.OrderNote(railing.PostCount, railing.SpindleCount));
    }

    [Fact]
    public void GableRoofCountsBothSlopedFaces()
    {
        // The 20 ft span at 6-in-12 rises 5 ft over a 10 ft run, so each face slopes √(10² + 5²) ≈
        // 11.18 ft. Two faces of 10 sheets give 20 sheets, and 22 after 10 percent waste.
        var roof = RoofSheathingLayout.Layout(24, 20, RoofPitch.Common6, RoofSheathingLayout.SurfaceFromIndex(1),
            PanelStockPreset.Size4x8, PanelHangDirection.Horizontal, true, 10);

        Assert.Equal(11.18, roof.SlopeLengthFeetPerFace, 2);
        Assert.Equal((2, 10, 20, 22), (roof.PlaneCount, roof.OneFaceLayout.BaseSheetCount, roof.BaseSheetCount, roof.SheetsWithWaste));
        Assert.Equal("22 sheets · 4×8 · 7/16\" OSB sheathing · roof",
            PanelCatalog.RoofOrderLine(roof.SheetsWithWaste, PanelStockPreset.Size4x8, PanelCatalog.RoofMaterialFromIndex(0)));
    }

    [Fact]
    public void ShedTotalsWallsGableTrianglesAndRoofWithWastePerSurface()
    {
        var wallMaterial = ShedSurfaceMaterials.WallFromIndex(0);
        var floor = ShedSurfaceMaterials.FloorFromIndex(0);
        var shed = ShedSheathingLayout.Layout(new ShedSheathingInput(12, 8, 8, RoofPitch.Common6,
            ShedSheathingLayout.RoofStyleFromIndex(0), ShedSheathingLayout.DoorFromIndex(0), 3, false, floor, 5.5,
            wallMaterial, PanelStockPreset.Size4x8, true, 10));
        var b = shed.Breakdown;

        // Waste is applied per surface and rounded up each time. Walls give 11 × 1.1 = 12.1 → 13
        // and the roof 4 × 1.1 = 4.4 → 5, for 18 in total. That is one more than the 17 that 15 ×
        // 1.1 = 16.5 would give.
        var total = ShedSurfaceMaterials.TotalSheetsWithSplitWaste(b, 10, false, floor, wallMaterial,
            out _, out _, out var wallOrder, out var roofOrder);

        Assert.True(shed.IsValid);
        Assert.Equal((8, 6, 2, 8), (b.SideWallBase, b.GableWallBase, b.GableTriangleBase, b.RoofBase));
        // Walls: six full sheets, eight half sheets two to a sheet, two 24 in triangle strips on one.
        Assert.Equal((11, 4, 15), (b.WallShellStock, b.RoofStock, b.TotalBase));
        Assert.Equal((13, 5, 18), (wallOrder, roofOrder, total));
        Assert.Equal(["13 sheets · 4×8 · 1/2″ plywood · shed walls", "5 sheets · 4×8 · 7/16″ OSB · shed roof"],
            ShedSurfaceMaterials.OrderLines(b, PanelStockPreset.Size4x8, 10, false, floor, wallMaterial, ShedSurfaceMaterials.RoofFromIndex(0)));
    }
}
