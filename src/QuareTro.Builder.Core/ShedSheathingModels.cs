/*
 * Immutable records carry a shed sheathing request in and bring back per-surface counts together
 * with a validity flag, a message and a summary line.
 */
namespace QuareTro.Builder.Core;

public sealed record ShedSheathingInput(
    double LengthFeet,
    double WidthFeet,
    double WallHeightFeet,
    RoofPitch Pitch,
    ShedRoofStyle RoofStyle,
    ShedDoorPlacement Door,
    double DoorWidthFeet,
    bool IncludeFloor,
    ShedFloorMaterial FloorMaterial,
    double FloorBoardFaceWidthInches,
    ShedWallMaterial WallMaterial,
    PanelStockPreset Stock,
    bool StaggerCourses,
    double WastePercent);

/// <summary>
/// The last two parameters are optional, so a caller that leaves them out gets a floor board face
/// width of 0 and DeckBoardPreset.TwoBySixx8.
/// </summary>
public sealed record ShedSheathingBreakdown(
    int FloorBase,
    int SideWallBase,
    int GableWallBase,
    int GableTriangleBase,
    int RoofBase,
    int WallShellStock,
    int RoofStock,
    int TotalBase,
    int SheetsWithWaste,
    double FloorBoardFaceWidthInches = 0,
    DeckBoardPreset FloorBoardPreset = DeckBoardPreset.TwoBySixx8);

public sealed record ShedSheathingResult(
    ShedSheathingBreakdown Breakdown,
    bool IsValid,
    string Message,
    string SummaryLine);
