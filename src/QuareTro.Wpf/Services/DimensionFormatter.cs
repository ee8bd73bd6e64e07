using System.Globalization;
using QuareTro.Wpf.ViewModels;

namespace QuareTro.Wpf.Services;

/// <summary>
/// Formats a length in inches for display. The text reads back through
/// <see cref="QuareTro.Services.WoodworkingPhraseParser"/>.
/// </summary>
public static class DimensionFormatter
{
    /// <summary>
    /// Fraction modes round to the nearest 1/16 or 1/64 and reduce it (23.25 → 23 1/4"); decimal
    /// mode gives three places (23.250"); metric gives millimetres to one place (590.6 mm).
    /// </summary>
    public static string Format(double inches, DimensionDisplayMode mode)
    {
        if (double.IsNaN(inches) || double.IsInfinity(inches))
            return string.Empty;

        return mode switch
        {
            DimensionDisplayMode.ImperialFraction16 => FormatFraction(inches, 16),
            DimensionDisplayMode.ImperialFraction64 => FormatFraction(inches, 64),
            DimensionDisplayMode.Metric => (inches * 25.4).ToString("0.#", CultureInfo.InvariantCulture) + " mm",
            _ => inches.ToString("0.000", CultureInfo.InvariantCulture) + "\"",
        };
    }

    private static string FormatFraction(double inches, int denominator)
    {
        long steps = (long)Math.Round(Math.Abs(inches) * denominator, MidpointRounding.AwayFromZero);
        string sign = inches < 0 && steps > 0 ? "-" : string.Empty;
        long whole = steps / denominator;
        long numerator = steps % denominator;
        if (numerator == 0)
            return $"{sign}{whole}\"";

        long divisor = denominator;
        while (numerator % 2 == 0)
        {
            numerator /= 2;
            divisor /= 2;
        }

        // A zero whole part is left out, so half an inch reads 1/2".
        return whole == 0
            ? $"{sign}{numerator}/{divisor}\""
            : $"{sign}{whole} {numerator}/{divisor}\"";
    }
}
