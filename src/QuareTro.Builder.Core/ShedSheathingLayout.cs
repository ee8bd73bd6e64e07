namespace QuareTro.Builder.Core;

/// <summary>
/// Shed total: optional floor, four walls hung horizontally, gable triangles for a gable roof, and
/// the roof faces, all from one stock size. A gable roof has its ridge along the length, so the
/// triangles sit on the width walls; a lean-to slopes along the length, raising one width wall
/// and turning the length walls into trapezoids.
/// </summary>
public static class ShedSheathingLayout
{
    /// <summary>Door combo: 0 no door, 1 one door centred on a width (gable-end) wall.</summary>
    public static ShedDoorPlacement DoorFromIndex(int index) =>
        index == 1 ? ShedDoorPlacement.GableEnd : ShedDoorPlacement.None;

    /// <summary>Roof style combo: 0 gable, 1 lean-to.</summary>
    public static ShedRoofStyle RoofStyleFromIndex(int index) =>
        index == 1 ? ShedRoofStyle.ShedRoof : ShedRoofStyle.Gable;

    /// <summary>A full-height door centred on the wall.</summary>
    public static IReadOnlyList<WallOpening> SingleDoorCentered(double wallLengthFeet, double wallHeightFeet, double doorWidthFeet) =>
        WallPanelLayout.GarageSingleDoorCentered(wallLengthFeet, wallHeightFeet, doorWidthFeet);

    /// <summary>
    /// Never throws: an invalid size gives IsValid false, a zero breakdown and the reason in
    /// Message. Wall stock nests the pieces of all walls and triangles together; roof stock nests
    /// the pieces of all faces.
    /// </summary>
    public static ShedSheathingResult Layout(ShedSheathingInput input)
    {
        var error = Validate(input);
        if (error is not null)
            return new ShedSheathingResult(new ShedSheathingBreakdown(0, 0, 0, 0, 0, 0, 0, 0, 0), false, error, string.Empty);

        var (length, width, height, stock) = (input.LengthFeet, input.WidthFeet, input.WallHeightFeet, input.Stock);
        const PanelHangDirection hang = PanelHangDirection.Horizontal;
        var stagger = input.StaggerCourses ? WallPanelLayout.DefaultStaggerInches(stock, hang) : 0;
        var gable = input.RoofStyle == ShedRoofStyle.Gable;
        var (alongX, alongY) = PanelStockCounter.OrientedSheet(stock, hang);

        int sideBase = 0, endBase = 0, triangleBase = 0, wallStock = 0;
        if (ShedSurfaceMaterials.EstimatesWallPanels(input.WallMaterial))
        {
            var wallPieces = new List<PanelPlacement>();
            int AddWall(double runFeet, double riseFeet, bool door)
            {
                var wall = WallPanelLayout.Layout(new WallLayoutInput(runFeet, riseFeet, stock, hang, stagger,
                    door ? SingleDoorCentered(runFeet, height, input.DoorWidthFeet) : null));
                wallPieces.AddRange(wall.Placements);
                return wall.BaseSheetCount;
            }

            var endDoor = input.Door == ShedDoorPlacement.GableEnd;
            var sideDoor = input.Door == ShedDoorPlacement.SideWall;
            sideBase = AddWall(length, height, sideDoor) + AddWall(length, height, false);
            if (gable)
            {
                endBase = AddWall(width, height, endDoor) + AddWall(width, height, false);
                var ridge = input.Pitch.RidgeHeightInches(width * 12);
                for (var i = 0; i < 2; i++)
                {
                    var triangle = GableEndLayout.Layout(new GableLayoutInput(width * 12, ridge, height * 12, stock, hang, stagger));
                    triangleBase += triangle.BaseSheetCount;
                    wallPieces.AddRange(triangle.Placements);
                }
            }
            else
            {
                // The high end sits on the left, as the preview draws it: rise over the full length.
                var rise = input.Pitch.RisePerFootRun / 12.0 * length * 12;
                endBase = AddWall(width, height, endDoor) + AddWall(width, height + rise / 12, false);
                for (var i = 0; i < 2; i++)
                {
                    sideBase += GableEndLayout.LayCourses(wallPieces, rise, height * 12, alongX, alongY, stagger,
                        y => (0, length * 12 * (1 - y / rise)));
                }
            }

            wallStock = PanelStockCounter.CountSheets(wallPieces, stock, hang);
        }

        var planes = gable ? 2 : 1;
        var face = gable
            ? WallPanelLayout.Layout(new WallLayoutInput(length, width / 2 * input.Pitch.SlopeFactor, stock, hang, stagger, null))
            : WallPanelLayout.Layout(new WallLayoutInput(width, length * input.Pitch.SlopeFactor, stock, hang, stagger, null));
        var roofBase = face.BaseSheetCount * planes;
        var roofStock = PanelStockCounter.CountSheets(
            Enumerable.Repeat(face.Placements, planes).SelectMany(p => p).ToList(), stock, hang);

        var floorBase = 0;
        var floorPanels = input.IncludeFloor && ShedSurfaceMaterials.EstimatesFloorPanels(input.FloorMaterial);
        if (floorPanels)
        {
            floorBase = WallPanelLayout.Layout(
                FloorUnderlayLayout.Input(length, width, stock, hang, stagger, input.StaggerCourses)).StockSheetCount;
        }
        else if (input.IncludeFloor && ShedSurfaceMaterials.EstimatesFloorBoards(input.FloorMaterial))
        {
            floorBase = DeckSurfaceLayout.Layout(length, width, DeckBoardPreset.TwoBySixx8, hang,
                input.StaggerCourses, 0, input.FloorBoardFaceWidthInches).BaseSheetCount;
        }

        var totalBase = (floorPanels ? floorBase : 0) + wallStock + roofStock;
        var withWaste = (int)Math.Ceiling(totalBase * (1.0 + Math.Max(0, input.WastePercent) / 100.0));
        var breakdown = new ShedSheathingBreakdown(floorBase, sideBase, endBase, triangleBase, roofBase, wallStock,
            roofStock, totalBase, withWaste, input.FloorBoardFaceWidthInches, DeckBoardPreset.TwoBySixx8);
        return new ShedSheathingResult(breakdown, true, string.Empty, Summary(input));
    }

    private static string? Validate(ShedSheathingInput input)
    {
        if (input.LengthFeet <= 0 || input.WidthFeet <= 0 || input.WallHeightFeet <= 0)
            return "Enter shed length, width, and wall height greater than zero.";
        var limit = BuilderInputLimits.ValidatePlanRectangle(input.LengthFeet, input.WidthFeet)
            ?? BuilderInputLimits.ValidateWallHeightFeet(input.WallHeightFeet);
        if (limit is not null)
            return limit;
        if (input.IncludeFloor && ShedSurfaceMaterials.EstimatesFloorBoards(input.FloorMaterial) && input.FloorBoardFaceWidthInches <= 0)
            return "Enter a floor board face width greater than zero.";
        if (input.Door == ShedDoorPlacement.None)
            return null;
        if (input.DoorWidthFeet <= 0)
            return "Enter a door width greater than zero.";

        // The door needs 3 in of wall on each side.
        var wallFeet = input.Door == ShedDoorPlacement.SideWall ? input.LengthFeet : input.WidthFeet;
        var minFeet = WallPanelLayout.MinGarageWallLengthFeet(input.DoorWidthFeet, 1);
        return wallFeet + 0.01 < minFeet
            ? $"A {input.DoorWidthFeet:0.#}′ door needs a wall at least {minFeet:0.#}′ long (3″ each side)."
            : null;
    }

    private static string Summary(ShedSheathingInput input)
    {
        var roof = input.RoofStyle == ShedRoofStyle.Gable ? "gable" : "lean-to";
        var door = input.Door switch
        {
            ShedDoorPlacement.GableEnd => $"door {input.DoorWidthFeet:0.#}′ on {(input.RoofStyle == ShedRoofStyle.Gable ? "gable end" : "end wall")}",
            ShedDoorPlacement.SideWall => $"door {input.DoorWidthFeet:0.#}′ on side wall",
            _ => "no door",
        };
        return $"Shed {input.LengthFeet:0.#}′×{input.WidthFeet:0.#}′ · {input.WallHeightFeet:0.#}′ walls · {roof} {input.Pitch.Label} · " +
            $"{door} · {PanelCatalog.StockLabel(input.Stock)}{(input.StaggerCourses ? " · staggered courses" : "")}";
    }
}
