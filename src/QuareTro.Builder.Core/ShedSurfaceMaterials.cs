namespace QuareTro.Builder.Core;

/// <summary>
/// Shed material choices by combo index (the combos list them in another order than the enums),
/// which of them the sheet layout estimates, and the per-surface order with waste.
/// </summary>
public static class ShedSurfaceMaterials
{
    /// <summary>Plywood, OSB, tongue and groove panels, wood boards, gravel / skids / other.</summary>
    public static ShedFloorMaterial FloorFromIndex(int index) => index switch
    {
        1 => ShedFloorMaterial.OsbSevenSixteenth,
        2 => ShedFloorMaterial.PlywoodThreeQuarter,
        3 => ShedFloorMaterial.WoodBoards,
        4 => ShedFloorMaterial.NonPanelNotEstimated,
        _ => ShedFloorMaterial.PlywoodHalfInch,
    };

    /// <summary>Plywood, OSB, solid wood siding.</summary>
    public static ShedWallMaterial WallFromIndex(int index) => index switch
    {
        1 => ShedWallMaterial.OsbSevenSixteenth,
        2 => ShedWallMaterial.SolidWoodNotEstimated,
        _ => ShedWallMaterial.PlywoodHalfInch,
    };

    /// <summary>OSB, plywood.</summary>
    public static ShedRoofMaterial RoofFromIndex(int index) =>
        index == 1 ? ShedRoofMaterial.PlywoodHalfInch : ShedRoofMaterial.OsbSevenSixteenth;

    public static bool EstimatesWallPanels(ShedWallMaterial material) =>
        material != ShedWallMaterial.SolidWoodNotEstimated;

    public static bool EstimatesFloorPanels(ShedFloorMaterial material) =>
        material is ShedFloorMaterial.OsbSevenSixteenth
            or ShedFloorMaterial.PlywoodHalfInch
            or ShedFloorMaterial.PlywoodThreeQuarter;

    public static bool EstimatesFloorBoards(ShedFloorMaterial material) =>
        material == ShedFloorMaterial.WoodBoards;

    /// <summary>
    /// Waste is added to each surface and rounded up on its own; the total counts floor panels,
    /// walls and roof, while floor boards come back apart as pieces.
    /// </summary>
    public static int TotalSheetsWithSplitWaste(
        ShedSheathingBreakdown b,
        double wastePercent,
        bool includeFloor,
        ShedFloorMaterial floor,
        ShedWallMaterial wall,
        out int floorSheets,
        out int floorBoardPieces,
        out int wallOrder,
        out int roofOrder)
    {
        floorSheets = includeFloor && EstimatesFloorPanels(floor) ? WithWaste(b.FloorBase, wastePercent) : 0;
        floorBoardPieces = includeFloor && EstimatesFloorBoards(floor) ? WithWaste(b.FloorBase, wastePercent) : 0;
        wallOrder = EstimatesWallPanels(wall) ? WithWaste(b.WallShellStock, wastePercent) : 0;
        roofOrder = WithWaste(b.RoofStock, wastePercent);
        return floorSheets + wallOrder + roofOrder;
    }

    /// <summary>One order line per surface, e.g. "13 sheets · 4×8 · 1/2″ plywood · shed walls".</summary>
    public static IReadOnlyList<string> OrderLines(
        ShedSheathingBreakdown b,
        PanelStockPreset stock,
        double wastePercent,
        bool includeFloor,
        ShedFloorMaterial floor,
        ShedWallMaterial wall,
        ShedRoofMaterial roof)
    {
        TotalSheetsWithSplitWaste(b, wastePercent, includeFloor, floor, wall,
            out var floorSheets, out var floorBoards, out var wallOrder, out var roofOrder);
        var lines = new List<string>();
        if (includeFloor)
        {
            if (EstimatesFloorPanels(floor))
                lines.Add(PanelCatalog.Line(floorSheets, stock, Label(floor), "shed floor"));
            else if (EstimatesFloorBoards(floor))
                lines.Add($"{floorBoards} board{(floorBoards == 1 ? "" : "s")} · {DeckBoardCatalog.BoardLabel(b.FloorBoardPreset)} · {b.FloorBoardFaceWidthInches:0.##}″ face · shed floor");
            else
                lines.Add("Shed floor: gravel / skids / other — not estimated");
        }

        lines.Add(EstimatesWallPanels(wall)
            ? PanelCatalog.Line(wallOrder, stock, Label(wall), "shed walls")
            : "Shed walls: solid wood siding — not estimated");
        lines.Add(PanelCatalog.Line(roofOrder, stock, Label(roof), "shed roof"));
        return lines;
    }

    private static int WithWaste(int count, double wastePercent) =>
        (int)Math.Ceiling(count * (1.0 + Math.Max(0, wastePercent) / 100.0));

    /// <summary>Thickness and kind from the enum member name, e.g. PlywoodThreeQuarter → "3/4″ plywood".</summary>
    private static string Label(Enum material) => material.ToString() switch
    {
        "OsbSevenSixteenth" => "7/16″ OSB",
        "PlywoodThreeEighths" => "3/8″ plywood",
        "PlywoodFiveEighths" => "5/8″ plywood",
        "PlywoodThreeQuarter" => "3/4″ plywood",
        _ => "1/2″ plywood",
    };
}
