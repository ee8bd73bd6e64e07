/*
 * Checks single rules of the Builder calculations: offcut reuse in the sheet count, opening
 * overlap at shared edges, rejection of an even row too wide for its wall, a railing with no side,
 * and the JSON offcut export. Each test calls the layout types directly and compares counts,
 * messages or the written JSON.
 */
using System.Text.Json;
using QuareTro.Builder.Core;
using QuareTro.Builder.Core.Export;

namespace QuareTro.Tests;

/// <summary>Rules the Builder tabs rest on.</summary>
public class BuilderRuleTests
{
    /// <summary>
    /// A 20 × 8 ft wall of 4×8 sheets hung horizontally with a 48 in stagger and no openings,
    /// shared by two tests.
    /// </summary>
    private static WallLayoutResult StaggeredWall20x8() =>
        WallPanelLayout.Layout(new WallLayoutInput(20, 8, PanelStockPreset.Size4x8, PanelHangDirection.Horizontal, 48, null));

    [Fact]
    public void StockCountReusesOffcutsOnlyWhereThePiecesFit()
    {
        // 96, 96, 48 / 48, 96, 96: the two half sheets come from one sheet.
        var wall = StaggeredWall20x8();
        // Three 60 in pieces: two of them would need 120 in of a 96 in sheet, so no offcut can
        // take a second piece and each one costs a whole sheet.
        PanelPlacement[] wide = [new(0, 0, 60, 48, true), new(60, 0, 60, 48, true), new(120, 0, 60, 48, true)];

        Assert.Equal((6, 5), (wall.BaseSheetCount, wall.StockSheetCount));
        Assert.Equal(3, PanelStockCounter.CountSheets(wide, PanelStockPreset.Size4x8, PanelHangDirection.Horizontal));
    }

    [Fact]
    public void OpeningsThatOnlyTouchDoNotOverlap()
    {
        // The first door spans 3 to 13 ft. A second door starting at 13 ft only shares an edge,
        // one at 12.5 ft overlaps by half a foot, and the two stacked windows meet at 4 ft.
        var door1 = WallOpening.FromFeet(3, 10, 0, 8);

        Assert.False(door1.Overlaps(WallOpening.FromFeet(13, 10, 0, 8)));
        Assert.True(door1.Overlaps(WallOpening.FromFeet(12.5, 10, 0, 8)));
        Assert.False(WallOpening.FromFeet(3, 3, 0, 4).Overlaps(WallOpening.FromFeet(3, 3, 4, 2)));
    }

    [Fact]
    public void EvenRowWiderThanTheWallIsRejected()
    {
        // Three 3 ft openings 1 ft apart need 3 × 3 + 2 × 1 = 11 ft, one more than the wall. The
        // jamb then comes back 0, and a row of zero openings is no error.
        var row = new WallOpeningRowLayout.EvenRowInput(10, 8, 3, 3, 4, 3, 1);

        var result = WallOpeningRowLayout.TryBuildCenteredRow(row);

        Assert.Empty(result.Openings);
        Assert.Equal("The row of 3 openings is 11′ wide, more than the 10′ wall.", result.Error);
        Assert.Equal(0, WallOpeningRowLayout.SymmetricJambFeet(10, 3, 3, 1));
        Assert.Null(WallOpeningRowLayout.TryBuildCenteredRow(row with { Count = 0 }).Error);
    }

    [Fact]
    public void RailingWithNoSideChosenIsInvalid()
    {
        var railing = DeckRailingLayout.Layout(new DeckRailingInput(16, 12, new DeckRailingSides(false, false, false, false), 6, 4, 1.5));

        Assert.False(railing.IsValid);
        Assert.Equal("Railing: select at least one side.", railing.Message);
        Assert.Equal((0, 0), (railing.PostCount, railing.SpindleCount));
    }

    [Fact]
    public void OffcutExportWritesTheLayoutPiecesGroupedBySize()
    {
        var pieces = new List<(string Source, PanelPlacement Placement)>();
        // With the factor 2, the wall's four full pieces and two half pieces become the 8 and 4 in
        // the grouped export.
        OffcutExportPieces.AddPlacements(pieces, "Wall", StaggeredWall20x8().Placements, 2);
        var (material, thickness) = OffcutExportMaterial.FromPanel(PanelMaterial.SheathingOsbSevenSixteenth);
        var document = new OffcutExportDocument { Pieces = OffcutExportPieces.FromPlacements(pieces, material, thickness) };
        // The file is read back and deleted before any assertion runs, so a failing check leaves
        // no temp file behind.
        var path = Path.GetTempFileName();

        OffcutExportWriter.WriteFile(path, document);
        using var json = JsonDocument.Parse(File.ReadAllText(path));
        File.Delete(path);

        var rows = json.RootElement.GetProperty("pieces").EnumerateArray()
            .Select(p => (p.GetProperty("label").GetString(), p.GetProperty("quantity").GetInt32()))
            .ToList();
        Assert.Equal(1, json.RootElement.GetProperty("formatVersion").GetInt32());
        Assert.Equal([("Wall 48×48 in", 4), ("Wall 96×48 in", 8)], rows);
        // 0.4375 in is 7/16, the thickness taken from the OSB panel material.
        Assert.Equal(0.4375, json.RootElement.GetProperty("pieces")[0].GetProperty("thicknessIn").GetDouble());
    }
}
