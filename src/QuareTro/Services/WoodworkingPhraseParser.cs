/*
 * Turns a typed dimension into a number and a unit. TryParse first maps typographic primes and
 * curly quotes to ASCII. It then tries feet-and-inches, which calls itself on the inch remainder.
 * Otherwise it strips a trailing unit suffix and hands the rest to TryParseNumber, which accepts a
 * mixed fraction or a decimal. ToInches converts a parsed value afterwards, and a value with no
 * unit passes through unchanged, as inches would.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace QuareTro.Services
{
    /// <summary>
    /// Reads dimensions as woodworkers type them: decimals (23.5 or 23,5), shop fractions
    /// (3/4, 1 1/2, 1-1/2), an optional unit suffix (in, ", mm, cm, m) and feet with inches
    /// (2' 3"). A bare number comes back with no unit.
    /// </summary>
    public static class WoodworkingPhraseParser
    {
        /// <summary>
        /// Feet as a whole or decimal number, then one of ', ft, feet or foot, then anything left
        /// over, which becomes the inches part.
        /// </summary>
        private static readonly Regex FeetAndInches = new Regex(
            @"^(?<ft>\d+(?:[.,]\d+)?)\s*(?:'|ft|feet|foot)\s*(?<rest>.*)$",
            RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

        /// <summary>
        /// The lazy number group tries the shortest number first, so in 89mm the unit is mm, not m.
        /// A bare unit leaves the number group empty.
        /// </summary>
        private static readonly Regex UnitSuffix = new Regex(
            @"^(?<num>.*?)\s*(?<unit>mm|cm|m|in|inch|inches|"")$",
            RegexOptions.IgnoreCase | RegexOptions.CultureInvariant);

        /// <summary>
        /// The whole part is separated by spaces or a hyphen, so 1 1/2 and 1-1/2 both read as 1.5.
        /// </summary>
        private static readonly Regex MixedFraction = new Regex(
            @"^(?:(?<whole>\d+)(?:\s+|-))?(?<num>\d+)\s*/\s*(?<den>\d+)$",
            RegexOptions.CultureInvariant);

        private static readonly Regex Decimal = new Regex(
            @"^(?:\d+(?:[.,]\d*)?|[.,]\d+)$",
            RegexOptions.CultureInvariant);

        public static bool TryParse(string text, out double value, out MeasurementUnit unit)
        {
            value = 0;
            unit = MeasurementUnit.Unspecified;
            // Null, empty or blank text fails with the value 0 and the unit Unspecified set just
            // above.
            if (string.IsNullOrWhiteSpace(text)) return false;

            var s = text.Trim().Replace('\u2033', '"').Replace('\u201D', '"').Replace('\u2032', '\'').Replace('\u2019', '\'');

            var feet = FeetAndInches.Match(s);
            if (feet.Success)
            {
                double inches = 0;
                var rest = feet.Groups["rest"].Value.Trim();
                if (rest.Length > 0)
                {
                    // The remainder must itself parse and be inches or unitless: 2' 3" gives 2 ×
                    // 12 + 3 = 27, while 2' 30mm fails.
                    if (!TryParse(rest, out inches, out var restUnit)) return false;
                    if (restUnit != MeasurementUnit.Unspecified && restUnit != MeasurementUnit.Inches) return false;
                }
                value = ParseDecimal(feet.Groups["ft"].Value) * 12.0 + inches;
                unit = MeasurementUnit.Inches;
                return true;
            }

            var suffix = UnitSuffix.Match(s);
            // A number must come before the unit, so text that is only a unit falls through and
            // then fails as a number.
            if (suffix.Success && suffix.Groups["num"].Value.Length > 0)
            {
                // in, inch, inches and the double quote all fall to the default arm as inches.
                unit = suffix.Groups["unit"].Value.ToLowerInvariant() switch
                {
                    "mm" => MeasurementUnit.Millimeters,
                    "cm" => MeasurementUnit.Centimeters,
                    "m" => MeasurementUnit.Meters,
                    _ => MeasurementUnit.Inches,
                };
                s = suffix.Groups["num"].Value;
            }

            if (TryParseNumber(s, out value)) return true;
            // A failed number drops any unit found, so callers see Unspecified whenever the result
            // is false.
            unit = MeasurementUnit.Unspecified;
            return false;
        }

        /// <summary>
        /// Metric values are divided by the length of an inch in that unit: 25.4 mm is 1 in, and 1
        /// m is about 39.37 in.
        /// </summary>
        public static double ToInches(double value, MeasurementUnit unit) => unit switch
        {
            MeasurementUnit.Millimeters => value / 25.4,
            MeasurementUnit.Centimeters => value / 2.54,
            MeasurementUnit.Meters => value / 0.0254,
            _ => value,
        };

        private static bool TryParseNumber(string s, out double value)
        {
            value = 0;
            var fraction = MixedFraction.Match(s);
            if (fraction.Success)
            {
                double den = double.Parse(fraction.Groups["den"].Value, CultureInfo.InvariantCulture);
                // A zero denominator is rejected rather than divided by, so 3/0 returns false.
                if (den == 0) return false;
                double whole = fraction.Groups["whole"].Success
                    ? double.Parse(fraction.Groups["whole"].Value, CultureInfo.InvariantCulture)
                    : 0;
                value = whole + double.Parse(fraction.Groups["num"].Value, CultureInfo.InvariantCulture) / den;
                return true;
            }

            if (!Decimal.IsMatch(s)) return false;
            value = ParseDecimal(s);
            return true;
        }

        /// <summary>
        /// A comma is always taken as the decimal point, so 23,5 reads as 23.5 and 1,234 reads as
        /// 1.234.
        /// </summary>
        private static double ParseDecimal(string s) =>
            double.Parse(s.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture);
    }
}
