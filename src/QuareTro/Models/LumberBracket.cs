/*
 * Groups boards of one width and length with parts, and works out waste from the board area
 * against the area of parts placed on those boards.
 */
using System.Collections.Generic;
using System.Linq;

namespace QuareTro.Models
{
    public class LumberBracket
    {
        public string Name { get; set; } = string.Empty;
        public double Width { get; set; }
        public double BoardLength { get; set; } = 96.0; // Standard 8ft board, can be overridden
        public List<Sheet> Boards { get; set; } = new List<Sheet>();
        public List<Part> Parts { get; set; } = new List<Part>();
        
        public double WastePercentage
        {
            get
            {
                double totalArea = TotalBoardArea;
                if (totalArea == 0) return 0;
                // Only parts in each board's PlacedParts count. For example, two boards 6 wide and
                // 96 long give 1152; placed parts totalling 864 give (1 - 0.75) * 100 = 25.
                return (1 - (UsedPartArea / totalArea)) * 100;
            }
        }
        
        public double UsedPartArea => Boards.SelectMany(b => b.PlacedParts).Sum(p => p.Width * p.Height);
        public double TotalBoardArea => Boards.Count * Width * BoardLength;
    }
}
