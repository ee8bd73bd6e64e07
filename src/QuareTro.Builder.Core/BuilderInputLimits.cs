/*
 * Caps plan lengths, widths and wall heights, and builds the messages shown when a cap is hit or
 * the diagram is simplified. Each validator returns null when the value is acceptable and a
 * message when it exceeds its cap.
 */
namespace QuareTro.Builder.Core;

public static class BuilderInputLimits
{
    public const double MaxPlanDimensionFeet = 300;
    public const double MaxWallHeightFeet = 40;
    /// <summary>Beyond this many placements the diagram is simplified (counts stay exact).</summary>
    public const int MaxDiagramPlacements = 800;

    public static string PlanDimensionLimitNote =>
        $"Each length or width is limited to {MaxPlanDimensionFeet:0.#} ft so diagrams stay responsive.";

    public static string? ValidatePlanFeet(double feet, string fieldLabel)
    {
        // Zero or negative input returns null, the same as valid input, so this check only flags
        // values that are too large.
        if (feet <= 0)
            return null;
        if (feet > MaxPlanDimensionFeet)
            return $"{fieldLabel} is limited to {MaxPlanDimensionFeet:0.#} ft ({PlanDimensionLimitNote})";
        return null;
    }

    public static string? ValidateWallHeightFeet(double feet)
    {
        if (feet <= 0)
            return null;
        if (feet > MaxWallHeightFeet)
            return $"Wall height is limited to {MaxWallHeightFeet:0.#} ft for this tool.";
        return null;
    }

    public static string? ValidatePlanRectangle(double lengthFeet, double widthFeet) =>
        ValidatePlanFeet(lengthFeet, "Length") ?? ValidatePlanFeet(widthFeet, "Width");

    public static string DiagramSimplifiedMessage(int placementCount) =>
        $"Diagram simplified — {placementCount:N0} modules (draw limit {MaxDiagramPlacements:N0}). "
        + "Sheet counts above are still calculated.";
}
