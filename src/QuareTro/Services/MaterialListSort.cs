/*
 * Orders material names so that variants of one material sit together, sorted by thickness.
 */
using System;
using System.Text.RegularExpressions;

namespace QuareTro.Services
{
    public static class MaterialListSort
    {
        /// <summary>
        /// Strips a trailing whitespace-separated number or fraction with an optional inch mark, so
        /// Baltic Birch 3/4" and Oak 1.5 reduce to Baltic Birch and Oak.
        /// </summary>
        private static readonly Regex ThicknessSuffix = new Regex(
            @"\s+(?:\d+\s*/\s*\d+|\d+(?:\.\d+)?)""?\s*$",
            RegexOptions.Compiled);

        public static string NameKey(string displayName)
        {
            if (string.IsNullOrWhiteSpace(displayName)) return string.Empty;
            return ThicknessSuffix.Replace(displayName.Trim(), string.Empty);
        }

        public static int Compare(string nameA, double thicknessA, string nameB, double thicknessB)
        {
            // Base names compare case-insensitively first, then numeric thickness, then full names
            // as a tiebreak; null names compare as empty.
            int c = string.Compare(NameKey(nameA), NameKey(nameB), StringComparison.OrdinalIgnoreCase);
            if (c != 0) return c;
            c = thicknessA.CompareTo(thicknessB);
            if (c != 0) return c;
            return string.Compare(nameA ?? string.Empty, nameB ?? string.Empty, StringComparison.OrdinalIgnoreCase);
        }
    }
}
