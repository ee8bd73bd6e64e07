/*
 * Describes a stock lumber or sheet material: its species, grade, moisture and density, its cost,
 * and inventory figures such as stock quantity and reorder point. The full constructor copies its
 * arguments and chooses the stock unit from the category, while the parameterless one keeps the
 * declared defaults.
 */
using System;

namespace QuareTro.Models
{
    [Serializable]
    public class Material
    {
        public string Category { get; set; } = string.Empty;
        public string Species { get; set; } = string.Empty;
        public string Size { get; set; } = string.Empty;
        public string Grade { get; set; } = string.Empty;
        public double Moisture { get; set; }
        public double Density { get; set; } 
        
        public decimal Cost { get; set; }
        
        public double StockQuantity { get; set; }
        public double ReorderPoint { get; set; }
        public DateTime LastPurchased { get; set; }
        public string StockUnit { get; set; } = "Sheets";   // "Sheets" or "BF"
        public string Supplier { get; set; } = string.Empty;
        public string GrainType { get; set; } = string.Empty;

        public Material() { }

        public Material(string category, string species, string size, string grade, double moisture, double density, decimal cost, string grainType)
        {
            Category = category;
            Species = species;
            Size = size;
            Grade = grade;
            Moisture = moisture;
            Density = density;
            Cost = cost;
            GrainType = grainType;
            // The check ignores case, so a category such as "Plywood" or "sheet goods" gives
            // "Sheets" and any other category gives "BF". Supplier, stock figures and the purchase
            // date are not set here.
            StockUnit = category.ToUpper().Contains("PLY") || category.ToUpper().Contains("SHEET") ? "Sheets" : "BF";
        }
    }
}
