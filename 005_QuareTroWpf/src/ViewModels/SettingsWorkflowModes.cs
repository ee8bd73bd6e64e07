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
