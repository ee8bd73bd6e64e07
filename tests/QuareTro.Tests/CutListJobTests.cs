/*
 * Runs the cut-list jobs the way the program calls them. It covers the sheet optimizer under
 * rip-first and default configs, the saw-dependent edge trims, the solid-lumber and board
 * optimizers, glue-up planning, CSV part import, saving and loading templates, material
 * suggestions and sorting, and the dimension parser. Expected positions are traced from the trims
 * and the 0.125 in kerf: each later part starts at the previous start plus its length, any
 * allowance and the kerf.
 */
using QuareTro.Core;
using QuareTro.Models;
using QuareTro.Services;

namespace QuareTro.Tests;

public class CutListJobTests
{
    /// <summary>
    /// Four cabinet sides and one small part, enough to fill one 48 × 96 sheet in two columns.
    /// </summary>
    private static List<Part> CabinetParts() => new()
    {
        new Part { Id = "A", Width = 23.5, Height = 30 },
        new Part { Id = "B", Width = 23.5, Height = 30 },
        new Part { Id = "C", Width = 23.5, Height = 30 },
        new Part { Id = "D", Width = 23.5, Height = 30 },
        new Part { Id = "E", Width = 10, Height = 10 },
    };

    /// <summary>The sheet job as the program runs it: its rip-first config with the default settings.</summary>
    [Fact]
    public void RipFirstSheetJobPlacesEveryPartInClearRipLanes()
    {
        const double kerf = 0.125, trim = 0.25;
        // The trim is set both as the single EdgeTrim and per side, and the optimizer call passes
        // kerf and trim again as arguments.
        var config = new CutStrategyConfig
        {
            Strategy = CuttingStrategy.RipFirstThenCrosscut,
            AllowPartRotation = true,
            KerfWidth = kerf,
            EdgeTrim = trim,
            TrimLeft = trim,
            TrimRight = trim,
            TrimTop = trim,
            TrimBottom = trim,
            MaterialHasGrain = true,
            MatchGrainDirection = true,
            PrioritizeSafeCuts = true,
            RequireFullRipAndCrosscutPerSheet = true,
            DisableNonGuillotineGaps = true,
            SheetWidth = 48,
            SheetHeight = 96,
        };

        var result = PlywoodOptimizer.OptimizeMultiStrategy(CabinetParts(), 48, 96, kerf, trim, allowRotation: true, config: config);

        Assert.Equal("Rip first, then crosscut (columns)", result.StrategyName);
        var sheet = Assert.Single(result.Sheets);
        Assert.Empty(result.UnplacedParts);
        Assert.Equal(5, sheet.PlacedParts.Count);
        // The two rip lanes start at the 0.25 left trim and at 0.25 + 23.5 + 0.125 = 23.875. The
        // second lane ends at 47.375, inside 48 − 0.25.
        Assert.Equal(new[] { 0.25, 23.875 }, sheet.PlacedParts.Select(p => p.X).Distinct().OrderBy(x => x));
        Assert.True(PlywoodOptimizer.IsVerticalStripRipLayoutOnAllSheets(result, 48, 96, config.GetSawConstrainedTrims(), kerf));
    }

    [Fact]
    public void DefaultConfigRacesTheSmartStrategiesWithSawConstrainedTrims()
    {
        var config = new CutStrategyConfig();

        var result = PlywoodOptimizer.OptimizeMultiStrategy(CabinetParts(), 48, 96, 0.125, 0.25, config: config);

        // Without a chosen strategy, the race ends on one of the Smart variants.
        Assert.StartsWith("Smart", result.StrategyName);
        Assert.Single(result.Sheets);
        // A 48" wide sheet is wider than the standard saw's 30" crosscut capacity: no top/bottom trim.
        Assert.Equal(new SheetEdgeTrims(0.25, 0.25, 0, 0), result.EdgeTrims);
    }

    [Fact]
    public void SlidingSawKeepsTheTopAndBottomTrimsOfAWideSheet()
    {
        // Left and right keep the 0.25 default. The sliding saw keeps the 1 in top and bottom
        // trims that the standard saw drops on a 48 in sheet.
        var config = new CutStrategyConfig { TableSawType = SawType.SlidingTableSaw, TrimTop = 1, TrimBottom = 1 };

        Assert.Equal(new SheetEdgeTrims(0.25, 0.25, 1, 1), config.GetSawConstrainedTrims());
    }

    [Fact]
    public void SolidStockWidthsListIsSplitDeduplicatedAndSorted()
    {
        // Commas, semicolons, spaces and x all split the list. The second 8 is dropped and the
        // rest are sorted in ascending order.
        var config = new CutStrategyConfig { SolidAdditionalStockWidthsCsv = "8,10; 6 x 4 8" };

        Assert.Equal(new[] { 4.0, 6, 8, 10 }, config.GetSolidAdditionalStockWidths());
    }

    [Fact]
    public void SolidLumberBuysBoardsPerSpeciesAndWidth()
    {
        var parts = new List<Part>
        {
            new() { Id = "Rail1", Width = 3.5, Height = 30, MaterialSpecies = "Oak" },
            new() { Id = "Rail2", Width = 3.5, Height = 30, MaterialSpecies = "Oak" },
            new() { Id = "Rail3", Width = 3.5, Height = 30, MaterialSpecies = "Oak" },
            new() { Id = "Top", Width = 5.5, Height = 40, MaterialSpecies = "Oak" },
            new() { Id = "TooLong", Width = 2, Height = 100, MaterialSpecies = "Oak" },
        };
        var requirements = new SolidLumberOptimizer.StockRequirements
        {
            ExtraWidth = 0.25, ExtraLength = 0.5, EdgeTrim = 0.125, BoardStartTrim = 0.25, BoardEndTrim = 0.25,
        };

        // 96 is the board length, so the 100 in TooLong part cannot fit on any board.
        var result = SolidLumberOptimizer.OptimizeLinear(parts, 0.125, 96, requirements: requirements);

        Assert.True(result.IsLinear);
        // Each species and width gets its own bracket, so the rails and the top land on different
        // stock widths.
        Assert.Equal(new[] { "Oak - 4\" Stock", "Oak - 6\" Stock" }, result.Brackets.Select(b => b.Name).OrderBy(n => n));
        var rails = result.Brackets.Single(b => b.Width == 4).Boards.Single().PlacedParts;
        // The first rail starts after the 0.25 board start trim. Each next rail starts 30 + 0.5
        // extra length + 0.125 kerf further on, giving 30.875 and then 61.5.
        Assert.Equal(new[] { 0.25, 30.875, 61.5 }, rails.Select(p => p.X).OrderBy(x => x));
        Assert.Equal("TooLong", Assert.Single(result.UnplacedParts).Id);
    }

    [Fact]
    public void WoodCutOptimizerFillsOneBoardInARow()
    {
        var parts = new List<WoodCutOptimizerV2.CutPart>
        {
            new() { PartName = "A", Width = 2, Length = 50 },
            new() { PartName = "C", Width = 2, Length = 40 },
        };

        // Both parts go end to end on the one board: 50 + 0.125 + 40 = 90.125 fits within 96.
        var output = new WoodCutOptimizerV2(0.125).OptimizeCuts(parts, new() { new() { Width = 4, Length = 96 } });

        var layout = Assert.Single(output.Layouts);
        Assert.Equal(new[] { 0.0, 50.125 }, layout.Placements.Select(p => p.X));
        Assert.Empty(output.UnplacedParts);
    }

    [Fact]
    public void GlueUpPlanPutsPanelsOnBlanksAndCountsBoards()
    {
        var panels = new List<SolidPanelGlueUpPlanner.GlueUpPanelInput>
        {
            new() { RowNumber = 1, PartName = "Top", Quantity = 2, Width = 20, Length = 30 },
            new() { RowNumber = 2, PartName = "Side", Quantity = 1, Width = 20, Length = 30 },
            new() { RowNumber = 3, PartName = "Long", Quantity = 1, Width = 12, Length = 110 },
        };

        // Three 30 in panels share the first blank at 0, 30.125 and 60.25, spaced by the 0.125
        // kerf. The 110 in panel is longer than a 96 in board and needs a length joint.
        var plan = SolidPanelGlueUpPlanner.Build(panels, 96, 0.25, 0.25, 0.125, 0, useMetricDisplay: false);

        Assert.Equal(8.0, plan.StripNetWidth);
        Assert.Equal(2, plan.GlueUpBlanks.Count);
        Assert.Equal(new[] { 0, 30.125, 60.25 }, plan.GlueUpBlanks[0].Panels.Select(p => p.StartAlongStick));
        Assert.True(plan.GlueUpBlanks[1].NeedsLengthJoint);
        // The 110" panel's two rips each take two 96" boards joined end to end.
        Assert.Equal(4, plan.GlueUpBlanks[1].RawBoardsToPurchase);
        Assert.Equal(7, plan.TotalBoards);
        // Three 30 in panels with two kerfs need 90.25 in, which fits within 95.5. A fourth panel
        // would need 120.375.
        Assert.Equal(3, SolidPanelGlueUpPlanner.ComputePanelsPerBlank(95.5, 30, 0.125, false));
    }

    [Fact]
    public void CsvImportReadsRowsAndConsolidatesDuplicates()
    {
        // The unique name keeps runs from colliding, and the finally block removes the file
        // whatever the assertions do.
        var path = Path.Combine(Path.GetTempPath(), $"qt-import-{Guid.NewGuid():N}.csv");
        // The last row has a width of abc and is skipped with an error. The two Side rows differ
        // only in quantity and grain.
        File.WriteAllText(path,
            "Part Name,Width,Length,Qty,Material,Grain\n" +
            "Side,23.25,30,2,Oak Ply,yes\n" +
            "Shelf,22.5,11.25,3,Oak Ply,no\n" +
            "Side,23.25,30,1,Oak Ply,no\n" +
            "Bad,abc,30,1,Oak Ply,no\n");
        try
        {
            var result = CsvPartListImporter.ImportFromFile(path);
            var rows = CsvPartListImporter.ConsolidateRows(result.Rows).ToList();

            Assert.Equal(1, result.SkippedRowCount);
            Assert.Contains("invalid width or height", Assert.Single(result.Errors));
            var side = rows.Single(r => r.Name == "Side");
            // Consolidation sums 2 + 1 = 3 and keeps grain true, although the later Side row says
            // no.
            Assert.Equal((23.25, 30.0, 3, "Oak Ply", true), (side.Width, side.Height, side.Quantity, side.MaterialSpecies, side.HasVisibleGrain));
            Assert.Equal(2, rows.Count);
        }
        finally
        {
            File.Delete(path);
        }
    }

    [Fact]
    public void CsvImportOfAMissingFileReportsAnError()
    {
        // A file that does not exist gives an empty result with errors instead of an exception.
        var result = CsvPartListImporter.ImportFromFile(Path.Combine(Path.GetTempPath(), "no-such-parts-list.csv"));

        Assert.Empty(result.Rows);
        Assert.NotEmpty(result.Errors);
    }

    [Fact]
    public void TemplatesSaveAndLoadBackWithTheirParts()
    {
        var service = new TemplateService();
        // The Guid in the name keeps this template apart from others and matches the cleanup
        // pattern Test Shelf *.xml.
        var template = new ProjectTemplate
        {
            Name = $"Test Shelf {Guid.NewGuid():N}",
            Category = "Test",
            Parameters = { new TemplateParameter { Name = "Width", DefaultValue = 30 } },
            Parts = { new Part { Id = "Shelf", Width = 11.25, Height = 30, Banding = new[] { true, false, false, false } } },
        };
        service.SaveTemplate(template);
        // The test expects saved templates in a Templates folder beside the test binaries. The
        // cleanup removes only files that match this test's pattern.
        var folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Templates");
        try
        {
            // A fresh service instance does the reading. The parameter, sizes and first banding
            // flag must survive the XML write and read.
            var loaded = new TemplateService().GetTemplates().Single(t => t.Name == template.Name);

            Assert.Equal("Width", Assert.Single(loaded.Parameters).Name);
            var part = Assert.Single(loaded.Parts);
            Assert.Equal((11.25, 30.0, true), (part.Width, part.Height, part.Banding[0]));
            // The built-in templates are listed alongside saved ones.
            Assert.Contains(new TemplateService().GetTemplates(), t => t.Name == "Base Cabinet (Standard)");
        }
        finally
        {
            foreach (var file in Directory.GetFiles(folder, "Test Shelf *.xml")) File.Delete(file);
        }
    }

    [Fact]
    public void MaterialSuggestionsRankSheetGoodsByCostAndQuality()
    {
        var parts = new List<Part>
        {
            new() { Id = "Side", Width = 23.25, Height = 30, Quantity = 2 },
            new() { Id = "Shelf", Width = 22.5, Height = 11.25 },
        };
        var library = new List<Material>
        {
            new("Plywood", "Baltic Birch", "3/4", "B/BB", 8, 40, 95m, "Straight"),
            new("Plywood", "Maple", "3/4", "A1", 8, 40, 120m, "Straight"),
            new("Sheet", "MDF", "3/4", "", 8, 45, 45m, "None"),
            new("Hardwood", "Oak", "4/4", "FAS", 8, 45, 6.5m, "Straight"),
        };

        // Among the three sheet goods, the 45 MDF comes back as Budget and the 120 Maple as
        // Premium. The hardwood Oak is not among the suggestions.
        var suggestions = new MaterialMatcher().GetSuggestions(parts, library, 48, 96);

        Assert.Equal(
            new[] { ("Recommended", "Baltic Birch"), ("Budget", "MDF"), ("Premium", "Maple") },
            suggestions.Select(s => (s.Type, s.Material.Species)));
    }

    [Fact]
    public void MaterialsAreClassifiedAndSortedByNameThenThickness()
    {
        Assert.Equal("Sheet", MaterialClassification.InferSheetOrSolid("Baltic Birch", "Plywood"));
        Assert.Equal("Solid", MaterialClassification.InferSheetOrSolid("Hard Maple", "Hardwood"));

        // NameKey drops the thickness suffix from the name.
        Assert.Equal("Oak Ply", MaterialListSort.NameKey("Oak Ply 3/4\""));
        Assert.True(MaterialListSort.Compare("Oak Ply 1/2\"", 0.5, "Oak Ply 3/4\"", 0.75) < 0);
        // The names decide before thickness: lower-case birch comes first even though its 0.75 is
        // thicker.
        Assert.True(MaterialListSort.Compare("birch ply", 0.75, "Oak Ply", 0.25) < 0);
    }

    /// <summary>
    /// The cases cover comma decimals, a mixed fraction, a quoted fraction, feet with inches and
    /// each metric suffix. A bare number keeps Unspecified.
    /// </summary>
    [Theory]
    [InlineData("23,5", 23.5, MeasurementUnit.Unspecified)]
    [InlineData("1 1/2", 1.5, MeasurementUnit.Unspecified)]
    [InlineData("3/4\"", 0.75, MeasurementUnit.Inches)]
    [InlineData("2' 3\"", 27, MeasurementUnit.Inches)]
    [InlineData("89mm", 89, MeasurementUnit.Millimeters)]
    [InlineData("8.9 cm", 8.9, MeasurementUnit.Centimeters)]
    [InlineData("1.2 m", 1.2, MeasurementUnit.Meters)]
    public void ParserReadsShopPhrases(string text, double value, MeasurementUnit unit)
    {
        Assert.True(WoodworkingPhraseParser.TryParse(text, out var parsed, out var parsedUnit));
        Assert.Equal(value, parsed, 6);
        Assert.Equal(unit, parsedUnit);
    }

    [Fact]
    public void ParserRejectsTextThatIsNoSizeAndConvertsUnitsToInches()
    {
        // abc matches no pattern, and 3/0 hits the zero-denominator check.
        Assert.False(WoodworkingPhraseParser.TryParse("abc", out _, out _));
        Assert.False(WoodworkingPhraseParser.TryParse("3/0", out _, out _));
        Assert.Equal(1.0, WoodworkingPhraseParser.ToInches(25.4, MeasurementUnit.Millimeters), 9);
        Assert.Equal(39.37, WoodworkingPhraseParser.ToInches(1, MeasurementUnit.Meters), 2);
    }
}
