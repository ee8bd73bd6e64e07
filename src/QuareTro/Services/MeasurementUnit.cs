/*
 * Lists length units, with Unspecified as the default zero value.
 */
namespace QuareTro.Services
{
    public enum MeasurementUnit
    {
        Unspecified,
        Inches,
        Millimeters,
        Centimeters,
        Meters
    }
}
