namespace QuareTro.Builder.Core;

/// <summary>Stock for a garage front: wall and gable pieces nested together.</summary>
public static class GarageSheathingOrder
{
    /// <summary>
    /// Without a valid gable this is the wall's own stock count; with one, offcuts from either part
    /// serve the other; the result never exceeds the two counts added.
    /// </summary>
    public static int StockSheetCount(
        WallLayoutResult wall,
        GableLayoutResult? gable,
        PanelStockPreset stock,
        PanelHangDirection direction) =>
        gable is { IsValid: true }
            ? Math.Min(
                PanelStockCounter.CountSheets([.. wall.Placements, .. gable.Placements], stock, direction),
                wall.StockSheetCount + gable.StockSheetCount)
            : wall.StockSheetCount;
}
