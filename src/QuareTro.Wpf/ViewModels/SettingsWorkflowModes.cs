namespace QuareTro.Wpf.ViewModels;

/// <summary>How finished dimensions are shown in Dimensions settings.</summary>
public enum DimensionDisplayMode
{
    /// <summary>
    /// Denominators 16 and 64 name the fraction precision; Decimal3 means three decimal places.
    /// </summary>
    ImperialFraction16,
    ImperialFraction64,
    ImperialDecimal3,
    Metric
}

/// <summary>
/// Controls how QuareTro treats rip/crosscut workflow.
/// </summary>
public enum SheetCutWorkflow
{
    SmartAuto,
    RipFirstThenCrosscutShop,
    StrictClearRipAndCrosscutPerSheet,
    CncNestCabinetParts
}

/// <summary>
/// Remembered answer to the many-species prompt of a solid run. Stored as its number, so the
/// values must keep their order.
/// </summary>
public enum MixedSpeciesSolidRunMode
{
    AskEachRun = 0,
    UsePrimarySpeciesOnly = 1,
    KeepSpeciesSeparated = 2
}
