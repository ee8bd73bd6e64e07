/*
 * Picks up to three materials for a part list. It decides whether the parts need sheet goods,
 * keeps the library materials of the same kind and estimates each one's cost. The cheapest is
 * labelled Budget, the best graded Premium and the one nearest the average cost Recommended. The
 * list comes back ordered Recommended, Budget, Premium.
 */
using System.Collections.Generic;
using System.Linq;
using QuareTro.Models;

namespace QuareTro.Services
{
    public class MaterialMatcher
    {
        public class MaterialSuggestion
        {
            public string Type { get; set; } // "Recommended", "Budget", "Premium"
            public Material Material { get; set; }
            public decimal EstimatedTotalCost { get; set; }
            public double EstimatedWaste { get; set; }
            public string Pros { get; set; }
            public string Cons { get; set; }
            public int QualityStars { get; set; }
        }

        public List<MaterialSuggestion> GetSuggestions(List<Part> parts, List<Material> library, double sheetW,
            double sheetH)
        {
            var suggestions = new List<MaterialSuggestion>();
            if (parts.Count == 0 || library.Count == 0) return suggestions;

            var totalAreaNeeded = parts.Sum(p => p.Width * p.Height);
            // Any part with a PLY or SHEET category or a width over 12 makes the whole list a
            // sheet job; only library materials whose category gives the same sheet result are
            // kept.
            var needsSheet = parts.Any(p =>
                p.MaterialCategory.ToUpper().Contains("PLY") || p.MaterialCategory.ToUpper().Contains("SHEET") ||
                p.Width > 12);

            var suitableMaterials = library.Where(m =>
            {
                var isSheet = m.Category.ToUpper().Contains("PLY") || m.Category.ToUpper().Contains("SHEET");
                return needsSheet == isSheet;
            }).ToList();

            if (suitableMaterials.Count == 0) return suggestions;

            // Score and sort
            var ranked = suitableMaterials.Select(m =>
            {
                // Simple cost estimation
                var costPerSqFt = m.Cost;
                // Sheet cost counts whole sheets at 80% usable area: 5000 of part area on a 48 by
                // 96 sheet gives 5000 / 3686.4 = 1.36, rounded up to 2 sheets times Cost.
                // Otherwise area is divided by 144 and padded by 20%, so 1440 gives 12 times Cost.
                var estCost = needsSheet
                    ? (decimal)(int)System.Math.Ceiling(totalAreaNeeded / (sheetW * sheetH * 0.8)) * costPerSqFt
                    : (decimal)(totalAreaNeeded / 144.0 * 1.2) * costPerSqFt;

                var quality = GetQualityStars(m);
                // Waste is a fixed figure per kind, not derived from the parts.
                var waste = needsSheet ? 15.0 : 20.0;

                return new MaterialSuggestion
                {
                    Material = m,
                    EstimatedTotalCost = estCost,
                    EstimatedWaste = waste,
                    QualityStars = quality,
                    Pros = GetPros(m),
                    Cons = GetCons(m)
                };
            }).OrderBy(s => s.EstimatedTotalCost).ToList();

            // 1. Budget (Lowest Cost)
            var budget = ranked.First();
            budget.Type = "Budget";
            suggestions.Add(budget);

            // 2. Premium (Highest Quality)
            var premium = ranked.OrderByDescending(s => s.QualityStars).ThenByDescending(s => s.EstimatedTotalCost)
                .First();
            if (premium != budget)
            {
                premium.Type = "Premium";
                suggestions.Add(premium);
            }

            // 3. Balanced
            var balanced =
                ranked.OrderBy(s => System.Math.Abs((double)s.EstimatedTotalCost - (double)ranked.Average(r => r.EstimatedTotalCost)))
                    .First();
            // balanced is the entry whose cost is nearest the mean, earliest in cost order on
            // ties. When it repeats budget or premium, the cheapest remaining entry takes the
            // Recommended label, which needs at least three candidates.
            if (balanced != budget && balanced != premium)
            {
                balanced.Type = "Recommended";
                suggestions.Add(balanced);
            }
            else if (ranked.Count > 2)
            {
                var secondTier = ranked.FirstOrDefault(r => r != budget && r != premium);
                if (secondTier != null)
                {
                    secondTier.Type = "Recommended";
                    suggestions.Add(secondTier);
                }
            }

            return suggestions.OrderBy(s => s.Type == "Recommended" ? 0 : s.Type == "Budget" ? 1 : 2).ToList();
        }

        private int GetQualityStars(Material m)
        {
            // Checks are case-sensitive substrings taken in order, so any grade with a capital A
            // scores 5 and 1 Common scores 4.
            if (m.Grade.Contains("FAS") || m.Grade.Contains("A")) return 5;
            if (m.Grade.Contains("1") || m.Grade.Contains("B")) return 4;
            return 3;
        }

        private string GetPros(Material m)
        {
            // The first matching rule gives the text; a PLY category wins over the species checks.
            if (m.Category.ToUpper().Contains("PLY")) return "Dimensionally stable, consistent thickness.";
            if (m.Species.Contains("Oak")) return "Very durable, classic grain pattern.";
            if (m.Species.Contains("Walnut")) return "Beautiful dark color, premium feel.";
            return "Good availability, easy to work with.";
        }

        private string GetCons(Material m)
        {
            if (m.Cost > 10) return "High cost, requires careful planning.";
            if (m.Species.Contains("Pine")) return "Soft, prone to dents and scratches.";
            return "Requires standard woodworking tools.";
        }
    }
}
