/*
 * One board or sheet in a layout. It holds its placed parts, its shelf and free rectangles,
 * optional custom dimensions, an in-house flag and a species.
 */
using System.Collections.Generic;
using System.Linq;

namespace QuareTro.Models
{
    public class Sheet
    {
        /// <summary>Saw kerf in inches used when nothing else is set.</summary>
        public const double DefaultKerf = 0.125;

        public List<Part> PlacedParts { get; set; } = new List<Part>();
        
        public List<Rect> Shelves { get; set; } = new List<Rect>();
        public List<Rect> FreeRects { get; set; } = new List<Rect>();

        /// <summary>
        /// Adds up width times height for each placed part. For example, parts of 10×20 and 5×4
        /// give 220.
        /// </summary>
        public double UsedArea => PlacedParts.Sum(p => p.Width * p.Height);
        
        public double? CustomWidth { get; set; }
        public double? CustomHeight { get; set; }
        public bool IsInHouse { get; set; } = false;
        public string MaterialSpecies { get; set; } = "";
    }
}
