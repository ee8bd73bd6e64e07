namespace QuareTro.Builder.Core;

/// <summary>
/// Roof slope as inches of rise per 12 inches of run, e.g. 6 for a 6/12 roof.
/// </summary>
public readonly record struct RoofPitch(double RisePerFootRun)
{
    public static RoofPitch Common4 { get; } = new(4);
    public static RoofPitch Common6 { get; } = new(6);
    public static RoofPitch Common8 { get; } = new(8);

    public static RoofPitch FromRisePer12(double risePer12) => new(risePer12);

    /// <summary>Pitch as written on plans, e.g. "6/12".</summary>
    public string Label => $"{RisePerFootRun:0.#}/12";

    /// <summary>
    /// Sloped length per unit of run, e.g. 1.118 at 6/12, so a 10 ft run gives an 11.18 ft face.
    /// </summary>
    public double SlopeFactor => Math.Sqrt(1 + Math.Pow(RisePerFootRun / 12.0, 2));

    /// <summary>
    /// Rise from eave to ridge of a symmetric gable: each side runs half the span, e.g. a 96 in
    /// span at 6/12 gives 24 in.
    /// </summary>
    public double RidgeHeightInches(double spanInches) => spanInches / 2.0 * RisePerFootRun / 12.0;
}
