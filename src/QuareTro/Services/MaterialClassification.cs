/*
 * Classifies a material as "Sheet" or "Solid" from free text. A recognized explicitType wins, then
 * sheet-goods keywords in the category, then solid-wood keywords across species and category, with
 * "Sheet" as the fallback.
 */
using System;

namespace QuareTro.Services
{
    public static class MaterialClassification
    {
        public static string InferSheetOrSolid(string species, string category, string explicitType = null)
        {
            // Only Sheet or Solid, in any letter case, return early; other explicit values fall
            // through to keyword inference.
            if (!string.IsNullOrWhiteSpace(explicitType))
            {
                if (explicitType.Equals("Sheet", StringComparison.OrdinalIgnoreCase)) return "Sheet";
                if (explicitType.Equals("Solid", StringComparison.OrdinalIgnoreCase)) return "Solid";
            }

            // Category is checked for sheet keywords before species is looked at, so species Oak
            // with category Oak Plywood is Sheet.
            var cat = (category ?? string.Empty).Trim().ToUpperInvariant();
            if (cat.Contains("PLY") || cat.Contains("SHEET") || cat.Contains("PANEL") || cat.Contains("MDF") ||
                cat.Contains("OSB") || cat.Contains("PARTICLE") || cat.Contains("VENEER") ||
                cat.Contains("MELAMINE") || cat.Contains("HARDBOARD") || cat.Contains("MASONITE") ||
                cat.Contains("LAUAN"))
                return "Sheet";

            // Matching is by substring on the upper-cased text, so species Walnut with category
            // Hardwood gives WALNUT HARDWOOD and returns Solid; null or blank inputs match nothing
            // and end as Sheet.
            var full = ((species ?? string.Empty).Trim() + " " + (category ?? string.Empty).Trim()).Trim()
                .ToUpperInvariant();
            if (full.Contains("HARDWOOD") || full.Contains("SOFTWOOD") || full.Contains("LUMBER") ||
                full.Contains("OAK") || full.Contains("WALNUT") || full.Contains("CHERRY") ||
                full.Contains("PINE") || full.Contains("MAPLE") || full.Contains("HICKORY") ||
                full.Contains("ASH") || full.Contains("ALDER") || full.Contains("POPLAR") ||
                full.Contains("CEDAR") || full.Contains("BIRCH") || full.Contains("BEECH") ||
                full.Contains("MAHOGANY") || full.Contains("TEAK") || full.Contains("IPE") ||
                full.Contains("BOARD") || full.Contains("PLANK") || full.Contains("STICK") ||
                full.Contains("SYCAMORE") || full.Contains("ELM") || full.Contains("EBONY") ||
                full.Contains("ROSEWOOD") || full.Contains("ZEBRAWOOD") || full.Contains("BUTTERNUT") ||
                full.Contains("SOLID") || full.Contains("WOOD"))
                return "Solid";

            return "Sheet";
        }
    }
}
