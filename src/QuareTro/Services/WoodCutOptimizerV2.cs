/*
 * Packs rectangular parts onto stock boards row by row and adapts UI scenario inputs to and from
 * that packer. OptimizeSolidScenario turns scenario parts into cut parts with allowances added. It
 * builds a pool of boards for each width, trims their length and runs OptimizeCuts. It then maps
 * the layouts into a PackingResult, grouped into one bracket per board width. OptimizeCuts expands
 * quantities into single parts and tries the largest parts first on the smallest boards first.
 * Parts placed on a board are removed before the next board is tried, and any left at the end are
 * reported as unplaced.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuareTro.Models;

namespace QuareTro.Services
{
    /// <summary>
    /// Cut-list optimizer:
    /// returns optimized layouts with placements plus unplaced parts.
    /// </summary>
    public sealed class WoodCutOptimizerV2
    {
        public sealed class CutPart
        {
            public int RowNumber { get; set; }
            public string PartName { get; set; } = string.Empty;
            public double Width { get; set; }       // cross dimension (board width direction)
            public double Length { get; set; }      // along-board dimension
            /// <summary>
            /// OptimizeCuts treats a Quantity below 1 as 1.
            /// </summary>
            public int Quantity { get; set; } = 1;
            public string Material { get; set; } = string.Empty;
        }

        public sealed class StockBoard
        {
            public double Width { get; set; }       // cross dimension
            public double Length { get; set; }      // along-board dimension
        }

        public sealed class PartPlacement
        {
            public CutPart Part { get; set; } = new CutPart();
            /// <summary>
            /// Offset along the board length from the board's starting corner, as set by
            /// OptimizeCuts.
            /// </summary>
            public double X { get; set; }
            /// <summary>
            /// Offset across the board width, i.e. the top of the row the part sits in.
            /// </summary>
            public double Y { get; set; }
        }

        public sealed class BoardLayout
        {
            public StockBoard Board { get; set; } = new StockBoard();
            public List<PartPlacement> Placements { get; set; } = new List<PartPlacement>();
        }

        public sealed class OptimizationOutput
        {
            public List<BoardLayout> Layouts { get; set; } = new List<BoardLayout>();
            public List<CutPart> UnplacedParts { get; set; } = new List<CutPart>();
        }

        /// <summary>
        /// Gap added after each part along a row and between rows; a negative constructor value is
        /// clamped to zero.
        /// </summary>
        private readonly double _sawKerf;

        public WoodCutOptimizerV2(double sawKerf)
        {
            _sawKerf = sawKerf < 0 ? 0 : sawKerf;
        }

        public OptimizationOutput OptimizeCuts(List<CutPart> parts, List<StockBoard> stockBoards)
        {
            var output = new OptimizationOutput();
            // Null or empty input returns an empty result, so the given parts are not reported as
            // unplaced either.
            if (parts == null || stockBoards == null || parts.Count == 0 || stockBoards.Count == 0)
                return output;

            var layouts = new List<BoardLayout>();
            var expandedParts = new List<CutPart>();

            foreach (var p in parts)
            {
                // Each unit becomes its own object with Quantity 1 and the same RowNumber, so a
                // row with Quantity 3 yields three separately placeable parts.
                int qty = Math.Max(1, p.Quantity);
                for (int i = 0; i < qty; i++)
                {
                    expandedParts.Add(new CutPart
                    {
                        RowNumber = p.RowNumber,
                        PartName = p.PartName,
                        Width = p.Width,
                        Length = p.Length,
                        Material = p.Material,
                        Quantity = 1
                    });
                }
            }

            // Largest area first; the sort is stable, so parts with equal area keep their input
            // order.
            expandedParts = expandedParts
                .OrderByDescending(p => p.Width * p.Length)
                .ToList();

            // Boards with a zero or negative dimension are dropped, and smaller boards are filled
            // before larger ones.
            var boardsSorted = stockBoards
                .Where(b => b.Width > 0 && b.Length > 0)
                .OrderBy(b => b.Width * b.Length)
                .ToList();

            // Each board is used at most once, and the loop ends early once every part is placed.
            for (int boardIndex = 0; boardIndex < boardsSorted.Count && expandedParts.Count > 0; boardIndex++)
            {
                var stock = boardsSorted[boardIndex];
                var layout = new BoardLayout { Board = stock };

                // x is the next free position along the length, y the top of the current row,
                // bandHeight the widest part in that row.
                double x = 0;
                double y = 0;
                double bandHeight = 0;
                var placedOnBoard = new List<CutPart>();

                // Every remaining part is tried once on this board; a part that fails does not
                // stop later, smaller parts from being tried.
                foreach (var part in expandedParts.ToList())
                {
                    // Example: on a 96 x 6 board with kerf 0.125, a 30 x 3 part at x = 0 fits and
                    // moves x to 30.125.
                    if (x + part.Length <= stock.Length && y + part.Width <= stock.Width)
                    {
                        layout.Placements.Add(new PartPlacement { Part = part, X = x, Y = y });
                        x += part.Length + _sawKerf;
                        bandHeight = Math.Max(bandHeight, part.Width);
                        placedOnBoard.Add(part);
                        continue;
                    }

                    // A part that does not fit at the end of the current row starts a new row
                    // below it, offset by the tallest part in the row plus one kerf. A part that
                    // fits neither way, or is longer than the board, is skipped here and stays
                    // for a later board.
                    if (part.Length <= stock.Length && y + bandHeight + _sawKerf + part.Width <= stock.Width)
                    {
                        // The new row starts below the widest part of the previous row plus one
                        // kerf.
                        y += bandHeight + _sawKerf;
                        x = 0;
                        bandHeight = 0;

                        if (x + part.Length <= stock.Length && y + part.Width <= stock.Width)
                        {
                            layout.Placements.Add(new PartPlacement { Part = part, X = x, Y = y });
                            x += part.Length + _sawKerf;
                            // This part opens the row, so its width is the row's starting band
                            // height.
                            bandHeight = part.Width;
                            placedOnBoard.Add(part);
                        }
                    }
                }

                // Every placed part is added to placedOnBoard, so this removes all parts placed on this
                // board, not only those in the last row.
                foreach (var assigned in placedOnBoard)
                {
                    // Removal goes by object reference, so only the copy actually placed is taken
                    // out, not other copies of the same row.
                    expandedParts.Remove(assigned);
                }

                // Boards that received no part are left out of the layouts.
                if (layout.Placements.Count > 0)
                {
                    layouts.Add(layout);
                }
            }

            output.Layouts = layouts;
            // These are the parts that fit none of the boards they were tried on.
            output.UnplacedParts = expandedParts;
            return output;
        }

        /// <summary>
        /// Bridge method for UI scenario evaluation.
        /// </summary>
        public static PackingResult OptimizeSolidScenario(
            List<Part> parts,
            double kerf,
            double boardLength,
            List<double> stockWidths,
            double extraWidth,
            double extraLength,
            double boardStartTrim,
            double boardEndTrim)
        {
            var sourceParts = parts ?? new List<Part>();
            // Keeps only positive widths, drops duplicates and sorts ascending, so the narrowest
            // width comes first.
            var widths = (stockWidths ?? new List<double>())
                .Where(w => w > 0)
                .Distinct()
                .OrderBy(w => w)
                .ToList();
            if (widths.Count == 0)
            {
                // Fallback width when none is usable: for example, extraWidth 0.5 gives max(4,
                // 8.5) = 8.5.
                widths.Add(Math.Max(4, extraWidth + 8));
            }

            // Negative trims count as zero and the result is at least 1; for example, 96 minus 1
            // and 1 gives 94.
            double usableStockLength = Math.Max(1, boardLength - Math.Max(0, boardStartTrim) - Math.Max(0, boardEndTrim));
            // The length set while building the pool is replaced by the trimmed length further
            // down.
            var stockBoards = BuildStockBoards(widths, sourceParts.Count);
            var cutParts = new List<CutPart>(sourceParts.Count);

            for (int i = 0; i < sourceParts.Count; i++)
            {
                var src = sourceParts[i];
                // A part's Height becomes the along-board Length, and both dimensions grow by the
                // non-negative allowances with a floor of 0.01.
                cutParts.Add(new CutPart
                {
                    RowNumber = i + 1,
                    PartName = string.IsNullOrWhiteSpace(src.Id) ? $"Part_{i + 1}" : src.Id,
                    Quantity = 1,
                    Width = Math.Max(0.01, src.Width + Math.Max(0, extraWidth)),
                    Length = Math.Max(0.01, src.Height + Math.Max(0, extraLength)),
                    Material = src.MaterialSpecies ?? string.Empty
                });
            }

            for (int i = 0; i < stockBoards.Count; i++)
            {
                stockBoards[i].Length = usableStockLength;
            }

            var optimizer = new WoodCutOptimizerV2(kerf);
            var output = optimizer.OptimizeCuts(cutParts, stockBoards);
            // The untrimmed board length is passed on for the brackets, while packing used the
            // trimmed length.
            return ConvertToPackingResult(output, boardLength, widths);
        }

        private static List<StockBoard> BuildStockBoards(List<double> widths, int partCount)
        {
            var boards = new List<StockBoard>();
            // At least four boards per width, and one per part when there are more parts, so every
            // part could get its own board of any width.
            int boardsPerWidth = Math.Max(4, partCount);
            foreach (var width in widths)
            {
                for (int i = 0; i < boardsPerWidth; i++)
                {
                    boards.Add(new StockBoard { Width = width, Length = 96 });
                }
            }
            return boards;
        }

        private static PackingResult ConvertToPackingResult(OptimizationOutput output, double boardLength, List<double> scenarioWidths)
        {
            var result = new PackingResult
            {
                IsLinear = true,
                StrategyName = "WoodCutOptimizerV2"
            };

            foreach (var layout in output.Layouts)
            {
                var width = layout.Board.Width;
                // Layouts are grouped by board width within a 1e-6 tolerance, so each distinct
                // width gets one bracket and its boards are kept in layout order.
                var bracket = result.Brackets.FirstOrDefault(b => Math.Abs(b.Width - width) < 0.000001);
                if (bracket == null)
                {
                    bracket = new LumberBracket
                    {
                        Name = $"V2 {width:0.###}\" Stock",
                        Width = width,
                        BoardLength = boardLength
                    };
                    result.Brackets.Add(bracket);
                }

                var sheet = new Sheet();
                foreach (var placement in layout.Placements)
                {
                    // Dimensions include the allowances added earlier, and the along-board Length
                    // maps back to Height.
                    sheet.PlacedParts.Add(new Part
                    {
                        Id = placement.Part.PartName,
                        Width = placement.Part.Width,
                        Height = placement.Part.Length,
                        X = placement.X,
                        Y = placement.Y,
                        MaterialType = "Solid",
                        MaterialSpecies = placement.Part.Material
                    });
                }

                bracket.Boards.Add(sheet);
            }

            foreach (var unplaced in output.UnplacedParts)
            {
                // Unplaced parts carry no position.
                result.UnplacedParts.Add(new Part
                {
                    Id = unplaced.PartName,
                    Width = unplaced.Width,
                    Height = unplaced.Length,
                    MaterialType = "Solid",
                    MaterialSpecies = unplaced.Material
                });
            }

            // When nothing was placed, an empty bracket for the narrowest scenario width is added
            // so the result still has a bracket.
            if (result.Brackets.Count == 0 && scenarioWidths.Count > 0)
            {
                result.Brackets.Add(new LumberBracket
                {
                    Name = $"V2 {scenarioWidths[0]:0.###}\" Stock",
                    Width = scenarioWidths[0],
                    BoardLength = boardLength
                });
            }

            return result;
        }
    }
}
