/*
 * Holds one rectangular cut piece: its size and thickness, X and Y placement, a rotation flag,
 * four edge-banding flags, grain settings, count and material details. Clone copies each property
 * into a new instance and gives the copy its own banding array. After that, changing banding flags
 * on one part does not affect the other, and the copy's position can be moved freely.
 */
namespace QuareTro.Models
{
    public class Part
    {
        public string Id { get; set; } = string.Empty;

        public double Width { get; set; }
        public double Height { get; set; }
        public double Thickness { get; set; }

        public double X { get; set; }
        public double Y { get; set; }

        public bool Rotated { get; set; }
        
        /// <summary>
        /// Holds four flags, all false by default, and Clone keeps this length of four.
        /// </summary>
        public bool[] Banding { get; set; } = new bool[] { false, false, false, false };
        public bool HasVisibleGrain { get; set; } = false;
        public string GrainDirection { get; set; } = "None";
        
        // Material Context
        public string MaterialType { get; set; } = "Solid";
        public string MaterialSpecies { get; set; } = "";
        public string MaterialCategory { get; set; } = "";
        /// <summary>
        /// Decimal, matching the type of Material.Cost, so money values stay in decimal arithmetic.
        /// </summary>
        public decimal MaterialCostPerUnit { get; set; } = 0m;
        public string MaterialSize { get; set; } = "";
        public string MaterialGrade { get; set; } = "";
        public int Quantity { get; set; } = 1;

        /// <summary>
        /// A null Banding becomes a new array of four false flags in the copy, so the copy never
        /// has null banding.
        /// </summary>
        public Part Clone()
        {
            return new Part
            {
                Id = this.Id,
                Width = this.Width,
                Height = this.Height,
                Thickness = this.Thickness,
                X = this.X,
                Y = this.Y,
                Rotated = this.Rotated,
                Banding = this.Banding != null ? (bool[])this.Banding.Clone() : new bool[4],
                HasVisibleGrain = this.HasVisibleGrain,
                GrainDirection = this.GrainDirection,
                MaterialType = this.MaterialType,
                MaterialSpecies = this.MaterialSpecies,
                MaterialCategory = this.MaterialCategory,
                MaterialCostPerUnit = this.MaterialCostPerUnit,
                MaterialSize = this.MaterialSize,
                MaterialGrade = this.MaterialGrade,
                Quantity = this.Quantity
            };
        }
    }
}
