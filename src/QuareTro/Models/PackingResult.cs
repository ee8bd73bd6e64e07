/*
 * Holds the outcome of a packing run, plus small record types for yield history and shop
 * inventory. Yield is worked out again on every read from either the lumber brackets or the
 * sheets, so changing Brackets, Sheets, the sheet size or EdgeTrims changes it at once. The
 * nullable comparison values and the flags only carry what callers set; nothing in this file reads
 * them.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace QuareTro.Models
{
    public class PackingResult
    {
        public List<Sheet> Sheets { get; set; } = new List<Sheet>();
        public List<Part> UnplacedParts { get; set; } = new List<Part>();
        public List<LumberBracket> Brackets { get; set; } = new List<LumberBracket>();
        public string StrategyName { get; set; } = string.Empty;
        public DateTime RunTime { get; set; } = DateTime.Now;

        public double SheetWidth { get; set; }
        public double SheetHeight { get; set; }
        public double EdgeTrim { get; set; }
        public SheetEdgeTrims EdgeTrims { get; set; }
        /// <summary>
        /// Returns used area divided by available area as a fraction, or 0 when there is no area to
        /// divide by.
        /// </summary>
        public double Yield
        {
            get
            {
                // Any bracket makes this a linear result and the sheets are ignored; for example,
                // a board area of 200 with 150 used gives 0.75.
                if (Brackets.Count > 0)
                {
                    var totalArea = Brackets.Sum(b => b.TotalBoardArea);
                    return totalArea > 0 ? Brackets.Sum(b => b.UsedPartArea) / totalArea : 0;
                }

                // With no brackets and no sheets, the yield is 0 rather than a division by zero.
                if (Sheets == null || Sheets.Count == 0) return 0;

                double totalTrimmedArea = 0;
                double totalUsedArea = 0;

                foreach (var sheet in Sheets)
                {
                    // Use custom sheet dimensions when set, otherwise use default
                    double cw = sheet.CustomWidth ?? SheetWidth;
                    // A sheet's custom size overrides SheetWidth and SheetHeight for that sheet's
                    // area only.
                    double ch = sheet.CustomHeight ?? SheetHeight;

                    double usableW = EdgeTrims.UsableWidth(cw);
                    double usableH = EdgeTrims.UsableHeight(ch);

                    // Defensive: if trims exceed sheet size, use full sheet area (avoids zero/negative area)
                    if (usableW <= 0 || usableH <= 0)
                    {
                        // Falling back to the untrimmed size keeps the sheet in the denominator
                        // instead of adding zero or negative area.
                        usableW = cw;
                        usableH = ch;
                    }

                    totalTrimmedArea += usableW * usableH;
                    totalUsedArea += sheet.UsedArea;
                }

                // Areas are summed before dividing, so larger sheets weigh more than small ones in
                // the overall yield.
                return totalTrimmedArea > 0 ? totalUsedArea / totalTrimmedArea : 0;
            }
        }

        public bool IsLinear { get; set; }

        public bool AppliedStrictSheetGuard { get; set; }

        public double? StrictComparisonYield { get; set; }

        public int? StrictComparisonSheetCount { get; set; }

        public double? RipComparisonYield { get; set; }

        public int? RipComparisonSheetCount { get; set; }

        public bool RejectedLooseRipForMissingRipLanes { get; set; }

        public bool RipFirstFellBackToStrict { get; set; }

        public bool RipFirstLacksClearRipLanes { get; set; }

        public bool RipWouldSaveSheetsVsStrict { get; set; }
    }

    public class YieldHistoryItem
    {
        public DateTime Timestamp { get; set; } = DateTime.Now;
        public double YieldPercentage { get; set; }
        public string Strategy { get; set; } = string.Empty;
        public int SheetCount { get; set; }
        public int BracketCount { get; set; }
        public int PartCount { get; set; }

        /// <summary>
        /// The P1 format multiplies by 100, so YieldPercentage is a fraction such as 0.853, shown
        /// as about 85.3%.
        /// </summary>
        public string Summary => $"[{Timestamp:HH:mm:ss}] {Strategy}: {YieldPercentage:P1} Yield ({SheetCount} Sheets, {BracketCount} Brackets, {PartCount} Parts)";
    }

    [System.Serializable]
    public class InventoryItem
    {
        // Links the quantity to the material (e.g. "3/4 in MDF", "2x4x8 Pine")
        public string MaterialId { get; set; } = string.Empty;

        // The actual physical count in shop
        public double CurrentStock { get; set; }

        public double ReorderPoint { get; set; }

        // "Sheets" or "Linear Inches"
        public string Unit { get; set; } = "Sheets";

        // Cost estimation fields
        public decimal LastPrice { get; set; }

        public string Supplier { get; set; } = string.Empty;

        public DateTime LastPurchased { get; set; }
    }

}
