namespace QuareTro.Builder.Core;

/// <summary>Floor tab: the room is laid out as a face with its length along X and width along Y.</summary>
public static class FloorUnderlayLayout
{
    /// <summary>The offset applies only when staggerCourses is set.</summary>
    public static WallLayoutInput Input(
        double lengthFeet,
        double widthFeet,
        PanelStockPreset stock,
        PanelHangDirection direction,
        double staggerOffsetInches,
        bool staggerCourses) =>
        new(lengthFeet, widthFeet, stock, direction, staggerCourses ? staggerOffsetInches : 0, null);
}
