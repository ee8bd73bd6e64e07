namespace QuareTro.Builder.Core;

/// <summary>
/// OneFaceLayout is the developed face (ridge length × slope length) that is drawn; the counts
/// cover all PlaneCount identical faces.
/// </summary>
public sealed record RoofSheathingResult(
    bool IsValid,
    string? Message,
    WallLayoutResult OneFaceLayout,
    int PlaneCount,
    double SlopeLengthFeetPerFace,
    int BaseSheetCount,
    int SheetsWithWaste);

/// <summary>
/// Roof tab: the footprint width is the run of one plane, or split between two equal planes of a
/// symmetric gable; the pitch turns each run into its sloped face length.
/// </summary>
public static class RoofSheathingLayout
{
    public static RoofSurfaceCount SurfaceFromIndex(int index) =>
        index == 1 ? RoofSurfaceCount.TwoEqualPlanes : RoofSurfaceCount.OnePlane;

    public static string SurfaceLabel(RoofSurfaceCount surface) =>
        surface == RoofSurfaceCount.TwoEqualPlanes ? "two equal planes (gable)" : "one plane";

    /// <summary>
    /// A 24×20 ft gable at 6/12 gives two 24 × 11.18 ft faces; waste is added once to the pieces
    /// of both faces.
    /// </summary>
    public static RoofSheathingResult Layout(
        double lengthFeet,
        double widthFeet,
        RoofPitch pitch,
        RoofSurfaceCount surface,
        PanelStockPreset stock,
        PanelHangDirection direction,
        bool stagger,
        double wastePercent)
    {
        var planes = surface == RoofSurfaceCount.TwoEqualPlanes ? 2 : 1;
        if (lengthFeet <= 0 || widthFeet <= 0)
            return Invalid("Enter roof length and width greater than zero.", planes);
        if (BuilderInputLimits.ValidatePlanRectangle(lengthFeet, widthFeet) is { } limit)
            return Invalid(limit, planes);

        var slopeFeet = widthFeet / planes * pitch.SlopeFactor;
        var face = WallPanelLayout.Layout(new WallLayoutInput(
            lengthFeet,
            slopeFeet,
            stock,
            direction,
            stagger ? WallPanelLayout.DefaultStaggerInches(stock, direction) : 0,
            null));
        if (!face.IsValid)
            return new RoofSheathingResult(false, face.Message, face, planes, slopeFeet, 0, 0);

        var baseCount = face.BaseSheetCount * planes;
        var withWaste = (int)Math.Ceiling(baseCount * (1.0 + Math.Max(0, wastePercent) / 100.0));
        return new RoofSheathingResult(true, null, face, planes, slopeFeet, baseCount, withWaste);
    }

    private static RoofSheathingResult Invalid(string message, int planes) =>
        new(false, message, WallPanelLayout.Empty(message), planes, 0, 0, 0);
}
