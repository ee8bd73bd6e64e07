using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using QuareTro.Models;

namespace QuareTro
{
    [Serializable]
    public class CutStrategyConfig
    {
        public CuttingStrategy Strategy { get; set; }

        public OptimizationPriority Priority { get; set; }

        public bool AutoShowHistory { get; set; }

        public bool AllowPartRotation { get; set; }

        public double KerfWidth { get; set; } = 0.125;

        public double EdgeTrim { get; set; } = 0.25;

        public double TrimLeft { get; set; } = 0.25;
        public double TrimRight { get; set; } = 0.25;
        public double TrimTop { get; set; } = 0.25;
        public double TrimBottom { get; set; } = 0.25;

        public bool ShowToolTips { get; set; } = true;

        public SawType TableSawType { get; set; }

        public bool MaterialHasGrain { get; set; } = true;

        public bool MatchGrainDirection { get; set; } = true;

        public bool MinimizeGaps { get; set; } = true;

        public bool LargestPartsFirst { get; set; } = true;

        public bool GroupSimilarCuts { get; set; } = true;

        public double MinimumSafePieceSize { get; set; } = 3.0;

        public bool PrioritizeSafeCuts { get; set; } = true;

        public bool RequireFullRipAndCrosscutPerSheet { get; set; } = true;

        public bool DisableNonGuillotineGaps { get; set; } = true;

        public double MaxRipWidth { get; set; } = 24.0;

        public double CrosscutCapacity { get; set; } = 30.0;

        public double SheetWidth { get; set; } = 48.0;

        public double SheetHeight { get; set; } = 96.0;

        #region Solid / board ripping

        public double SolidBoardLength { get; set; } = 96.0;

        public double SolidKerfWidth { get; set; } = 0.125;

        public double SolidExtraWidth { get; set; } = 0.5;

        public double SolidExtraLength { get; set; } = 0.5;

        public double SolidBoardStartTrim { get; set; } = 0.25;

        public double SolidBoardEndTrim { get; set; } = 0.25;

        public double SolidCrosscutGap { get; set; }

        public double SolidEdgeTrim { get; set; }

        /// <summary>Comma or semicolon separated widths (inches), e.g. "8,10".</summary>
        public string SolidAdditionalStockWidthsCsv { get; set; } = string.Empty;

        #endregion

        #region Sheet edge trims (independent left / right / top / bottom)

        /// <summary>Apply legacy <see cref="EdgeTrim"/> to all sides when only the old aggregate is set.</summary>
        public void MigrateLegacySheetTrimsIfNeeded()
        {
            // Migration runs only when all four side trims are exactly zero and the aggregate is
            // positive. Any non-zero side leaves the stored values untouched.
            if (TrimLeft == 0 && TrimRight == 0 && TrimTop == 0 && TrimBottom == 0 && EdgeTrim > 0)
                TrimLeft = TrimRight = TrimTop = TrimBottom = EdgeTrim;
        }

        public SheetEdgeTrims GetSheetEdgeTrims()
        {
            MigrateLegacySheetTrimsIfNeeded();
            return new SheetEdgeTrims(TrimLeft, TrimRight, TrimTop, TrimBottom);
        }

        /// <summary>
        /// Trim amounts the planner honors. On sliding table saws and extended-capacity
        /// saws all user trims are honored as-is. On other saws the Top/Bottom trims are
        /// dropped when the sheet width exceeds the crosscut capacity. The stored user
        /// values are left unchanged.
        /// </summary>
        public SheetEdgeTrims GetSawConstrainedTrims()
        {
            MigrateLegacySheetTrimsIfNeeded();
            if (TableSawType == SawType.SlidingTableSaw ||
                TableSawType == SawType.ExtendedCapacitySaw)
            {
                return new SheetEdgeTrims(TrimLeft, TrimRight, TrimTop, TrimBottom);
            }

            double trimTopEff = TrimTop;
            double trimBottomEff = TrimBottom;

            // On other saws, a sheet wider than the crosscut capacity cannot be crosscut, so the
            // top and bottom trims drop to zero. The left and right trims always apply.
            if (SheetWidth > CrosscutCapacity)
            {
                trimTopEff = 0;
                trimBottomEff = 0;
            }

            return new SheetEdgeTrims(TrimLeft, TrimRight, trimTopEff, trimBottomEff);
        }

        /// <summary>
        /// True when the given edge trim is achievable with the configured saw. On non-sliding
        /// saws, Top/Bottom trims are not achievable when the sheet width exceeds the
        /// crosscut capacity.
        /// </summary>
        public bool CanTrimEdge(string edge)
        {
            if (TableSawType == SawType.SlidingTableSaw ||
                TableSawType == SawType.ExtendedCapacitySaw)
                return true;

            // The edge name must match "Top" or "Bottom" exactly, with the same case. Any other
            // string counts as trimmable.
            if (edge == "Top" || edge == "Bottom")
            {
                if (SheetWidth > CrosscutCapacity)
                    return false;
            }

            return true;
        }

        /// <summary>Keep <see cref="EdgeTrim"/> in sync for legacy callers (saved files, averages).</summary>
        public void SyncEdgeTrimAverageFromSides()
        {
            // This is a plain mean of the four sides. Example: trims of 0.25, 0.25, 0.5 and 0.5
            // give 0.375.
            EdgeTrim = (TrimLeft + TrimRight + TrimTop + TrimBottom) / 4.0;
        }

        #endregion

        public List<double> GetSolidAdditionalStockWidths()
        {
            // An empty or whitespace-only setting yields an empty list, never null.
            if (string.IsNullOrWhiteSpace(SolidAdditionalStockWidthsCsv))
                return new List<double>();

            return SolidAdditionalStockWidthsCsv
                .Split(new[] { ',', ';', ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(s => double.TryParse(s.Trim().Replace(',', '.'), NumberStyles.Any, CultureInfo.InvariantCulture, out double v) ? v : -1)
                .Where(v => v > 0)
                .Distinct()
                .OrderBy(v => v)
                .ToList();
        }
    }
}
