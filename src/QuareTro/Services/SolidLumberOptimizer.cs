/*
 * Plans crosscuts for solid lumber by laying parts in rows along a board's length, where a part's
 * Height runs along the board and its Width across it. OptimizeLinear reads the optional
 * requirements. When explicit stock sizes are given it hands every part to OptimizeCuts; otherwise
 * it groups parts by species and lets OptimizeSpecies open boards of bracketed widths as needed.
 * OptimizeSpecies keeps offering the remaining parts to open boards through TryPackPartsOntoBoard,
 * which filters by width bracket and calls TryPlacePartOnBoard; each ActiveBoard holds its own row
 * and cursor state. Filled boards are grouped into one LumberBracket per stock width, and parts
 * that fit nowhere go to UnplacedParts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuareTro.Models;

namespace QuareTro.Services
{
    public class SolidLumberOptimizer
    {
        /// <summary>
        /// One available stock size for OptimizeCuts: Width is compared with part widths across the
        /// board, Length with part heights along it, and Qty caps how many boards of this size may
        /// be used.
        /// </summary>
        public struct StockBoard
        {
            public double Width;
            public double Length;
            public int Qty;
        }

        /// <summary>
        /// Allowances applied while packing; OptimizeLinear reads each one as 0 when no
        /// requirements are passed.
        /// </summary>
        public struct StockRequirements
        {
            /// <summary>
            /// Added to every part's width, so a 3" part with 0.25" extra occupies 3.25" of the
            /// row.
            /// </summary>
            public double ExtraWidth;
            /// <summary>
            /// Added to every part's length, both in the fit check and when the cursor advances
            /// along the board.
            /// </summary>
            public double ExtraLength;
            /// <summary>
            /// Space left after each crosscut on top of the kerf; a negative value counts as 0.
            /// </summary>
            public double CrosscutGap;
            /// <summary>
            /// Taken off each long edge, so it reduces usable width by twice its value and widens
            /// the required bracket by the same amount.
            /// </summary>
            public double EdgeTrim;
            /// <summary>
            /// Length skipped at the start of a board; every row begins here.
            /// </summary>
            public double BoardStartTrim;
            /// <summary>
            /// Length kept free at the far end; parts must end by the board length minus this
            /// value.
            /// </summary>
            public double BoardEndTrim;
            /// <summary>
            /// Widths to use instead of whole-inch rounding; zero, negative and duplicate entries
            /// are dropped and the rest are sorted ascending.
            /// </summary>
            public List<double>? PreferredStockWidths;
        }

        /// <summary>
        /// boardLength is used only on the species path, because OptimizeCuts takes its lengths
        /// from the stock list.
        /// </summary>
        public static PackingResult OptimizeLinear(
            List<Part> parts, double kerf,
            double boardLength = 96,
            List<StockBoard>? stock = null,
            StockRequirements? requirements = null)
        {
            double extraW = requirements?.ExtraWidth ?? 0;
            double extraL = requirements?.ExtraLength ?? 0;
            double crosscutGap = requirements?.CrosscutGap ?? 0;
            double edgeTrim = requirements?.EdgeTrim ?? 0;
            double boardStartTrim = requirements?.BoardStartTrim ?? 0;
            double boardEndTrim = requirements?.BoardEndTrim ?? 0;
            // Ascending order matters: ResolveBracketWidth takes the first width large enough, so
            // this makes it the smallest one that fits. A null list becomes empty, which leaves
            // plain rounding up.
            var preferredStockWidths = requirements?.PreferredStockWidths?
                .Where(w => w > 0)
                .Distinct()
                .OrderBy(w => w)
                .ToList()
                ?? new();

            // With explicit stock, species grouping, preferred widths and boardLength are not
            // used; all parts are packed in one pass over the listed sizes.
            if (stock != null && stock.Count > 0)
                return OptimizeCuts(parts, stock, kerf, extraW, extraL, boardStartTrim, boardEndTrim, crosscutGap, edgeTrim);

            var results = new PackingResult { IsLinear = true, StrategyName = "Width-bracketed (same-width stock)" };
            // Each species is packed on its own boards, so different species never share a board;
            // a null species is labelled "Unknown" in bracket names.
            foreach (var grouped in parts.GroupBy(p => p.MaterialSpecies))
            {
                OptimizeSpecies(
                    grouped.Key ?? "Unknown",
                    grouped.ToList(), boardLength, kerf, extraW, extraL,
                    crosscutGap, edgeTrim, boardStartTrim, boardEndTrim,
                    preferredStockWidths, results);
            }
            return results;
        }

        /// <summary>
        /// Greedy packing for one species: remaining parts are offered to the open boards, and a
        /// new board is opened only when no open board accepts anything. Each pass either places at
        /// least one part or removes the largest part as unplaced, so the loop ends.
        /// </summary>
        private static void OptimizeSpecies(
            string species, List<Part> parts, double boardLength, double kerf,
            double extraW, double extraL, double crosscutGap, double edgeTrim,
            double boardStartTrim, double boardEndTrim,
            List<double> preferredWidths, PackingResult results)
        {
            // Sorted by area with the largest first; List.Remove keeps that order, so unplaced[0]
            // is the part that sets the width of any new board.
            var unplaced = parts.Select(p => p.Clone())
                .OrderByDescending(p => p.Width * p.Height)
                .ToList();

            var activeBoards = new List<ActiveBoard>();

            while (unplaced.Count > 0)
            {
                bool placedAnything = false;

                // Boards are visited narrowest first, then by most length left in the current row.
                // Each part only belongs on boards of its own bracket width, so this mainly
                // decides which board of a given width fills first.
                foreach (var board in activeBoards
                    .OrderBy(b => b.StockWidth)
                    .ThenByDescending(b => b.MaxLengthX - b.CurX))
                {
                    if (TryPackPartsOntoBoard(board, unplaced, kerf, extraW, extraL,
                            crosscutGap, preferredWidths))
                        placedAnything = true;
                }

                if (!placedAnything)
                {
                    // The new board's width is the bracket for the largest remaining part and both
                    // edge trims, e.g. a 5.2" part with 0.25" extra and 0.125" edge trim needs
                    // 5.7", which rounds up to 6" when no preferred width fits.
                    var largest = unplaced[0];
                    double requiredWidth = largest.Width + extraW + 2.0 * Math.Max(0, edgeTrim);
                    double targetStockWidth = ResolveBracketWidth(requiredWidth, preferredWidths);

                    var newBoard = new ActiveBoard(targetStockWidth, boardLength,
                        boardStartTrim, boardEndTrim, edgeTrim);
                    activeBoards.Add(newBoard);

                    // If even an empty board cannot take the part (it is longer than the board), the
                    // part is reported unplaced and the empty board dropped so the loop still
                    // advances.
                    if (!TryPackPartsOntoBoard(newBoard, unplaced, kerf, extraW, extraL,
                            crosscutGap, preferredWidths))
                    {
                        results.UnplacedParts.Add(largest);
                        unplaced.RemoveAt(0);
                        activeBoards.Remove(newBoard);
                    }
                }
            }

            // One bracket per stock width, narrowest first. Its Parts list gathers every part
            // placed on its boards, and its name reads like "Oak - 6" Stock".
            foreach (var group in activeBoards
                .GroupBy(b => b.StockWidth)
                .OrderBy(g => g.Key))
            {
                var bracket = new LumberBracket
                {
                    Name = $"{species} - {group.Key}\" Stock",
                    Width = group.Key,
                    BoardLength = boardLength,
                    Boards = group.Select(b => b.Sheet).ToList(),
                    Parts = group.SelectMany(b => b.Sheet.PlacedParts).ToList()
                };
                results.Brackets.Add(bracket);
            }
        }

        /// <summary>
        /// Packs all parts in <paramref name="unplaced"/> that naturally belong on this board's 
        /// stock width. Parts that don't fit are left in the list for other boards/stock sizes.
        /// </summary>
        private static bool TryPackPartsOntoBoard(
            ActiveBoard board,
            List<Part> unplaced,
            double kerf, double extraW, double extraL,
            double crosscutGap,
            List<double> preferredWidths)
        {
            bool anyPlaced = false;

            // Length still free in the current row, used to rank the candidates below.
            double remainingLength = board.MaxLengthX - board.CurX;

            // The width the edge trims take off the board counts with the extra width.
            var candidates = unplaced
                .Where(p => PartBelongsOnStock(p, board.StockWidth, extraW + board.StockWidth - board.UsableWidth, preferredWidths))
                .OrderByDescending(p => p.Height + extraL <= remainingLength ? 1 : 0)
                .ThenByDescending(p => p.Width * p.Height)
                .ToList();

            // Every candidate gets one try; one that fails stays in unplaced for other boards or a
            // new board.
            foreach (var c in candidates)
            {
                if (TryPlacePartOnBoard(board, c, kerf, extraW, extraL, crosscutGap))
                {
                    unplaced.Remove(c);
                    anyPlaced = true;
                    remainingLength = board.MaxLengthX - board.CurX;
                }
            }

            return anyPlaced;
        }

        /// <summary>
        /// Places the part at the cursor in the current row, or else opens the next row across the
        /// board and places it at the row start. Returns false without changing the board when
        /// neither fits.
        /// </summary>
        private static bool TryPlacePartOnBoard(
            ActiveBoard board, Part p,
            double kerf, double extraW, double extraL, double crosscutGap)
        {
            // Fit along the length: the part plus its extra length must end by MaxLengthX. The
            // kerf and gap that follow it do not have to fit.
            static bool curXfits(ActiveBoard b, Part part, double extraLength) =>
                b.CurX + part.Height + extraLength <= b.MaxLengthX;

            // Fit across the board: the part's width plus extra, measured from the current row's
            // edge, must stay within UsableWidth.
            static bool rowFits(ActiveBoard b, Part part, double extraWidth) =>
                b.CurrentRowY + part.Width + extraWidth <= b.UsableWidth;

            // The cursor advance includes kerf and gap, so the next part in the row starts past
            // the saw cut.
            double advanceAlong = AlongCut(p.Height, extraL, kerf, crosscutGap);

            if (curXfits(board, p, extraL) && rowFits(board, p, extraW))
            {
                PlacePart(board, p, board.CurX, board.CurrentRowY);
                board.CurX += advanceAlong;
                // The row is as wide as its widest part, so the next row clears every part in this
                // one.
                board.CurrentRowHeight = Math.Max(board.CurrentRowHeight, (p.Width + extraW));
                return true;
            }

            // The next row starts one kerf beyond the widest part in this row, e.g. a row 3.5"
            // wide starting at 0 opens the next row at 3.625" with a 0.125" kerf. A part too long
            // for an empty row opens none, so the current row keeps its remaining length.
            double nextRowY = board.CurrentRowY + board.CurrentRowHeight + kerf;
            if (board.BoardStartTrim + p.Height + extraL <= board.MaxLengthX
                && nextRowY + p.Width + extraW <= board.UsableWidth)
            {
                board.CurrentRowY = nextRowY;
                // The new row restarts at the start trim with zero height, so only the part placed
                // here sets its width.
                board.CurX = board.BoardStartTrim;
                board.CurrentRowHeight = 0;

                if (curXfits(board, p, extraL) && rowFits(board, p, extraW))
                {
                    PlacePart(board, p, board.CurX, board.CurrentRowY);
                    board.CurX += advanceAlong;
                    board.CurrentRowHeight = (p.Width + extraW);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Distance the cursor moves past a part: its length, the extra length, one kerf and the
        /// crosscut gap. A 24" part with 0.5 extra, 0.125 kerf and 0.25 gap moves it 24.875; a
        /// negative gap adds nothing.
        /// </summary>
        private static double AlongCut(double partLength, double extraL, double kerf, double crosscutGap)
        {
            return partLength + extraL + kerf + Math.Max(0, crosscutGap);
        }

        /// <summary>
        /// The position is stored on the part itself, and Rotated is cleared so Height stays along
        /// the board.
        /// </summary>
        private static void PlacePart(ActiveBoard board, Part p, double x, double y)
        {
            p.X = x;
            p.Y = y;
            p.Rotated = false;
            board.Sheet.PlacedParts.Add(p);
        }

        /// <summary>
        /// A part belongs on a stock width only if it fits and its own bracket is that width. With
        /// preferred widths 4 and 6, a part needing 3.5 waits for a 4" board instead of going onto
        /// a 6" one. The 0.000001 tolerance absorbs rounding in sums of fractional inches.
        /// </summary>
        private static bool PartBelongsOnStock(Part part, double stockWidth, double extraW,
            List<double> preferredWidths)
        {
            double partNeeds = part.Width + extraW;
            if (partNeeds > stockWidth + 0.000001) return false;

            double bracket = ResolveBracketWidth(partNeeds, preferredWidths);
            return Math.Abs(bracket - stockWidth) < 0.000001;
        }

        /// <summary>
        /// Picks the first preferred width at least as large as required, or else rounds up to the
        /// next whole number. For example, 5.7 with no preferences gives 6, and 8.3 with
        /// preferences 4, 6 and 8 gives 9. Exact whole numbers stay unchanged.
        /// </summary>
        private static double ResolveBracketWidth(double requiredWidth, List<double> preferredWidths)
        {
            if (preferredWidths != null)
            {
                foreach (var candidate in preferredWidths)
                {
                    if (candidate >= requiredWidth)
                        return candidate;
                }
            }

            return Math.Ceiling(requiredWidth);
        }

        /// <summary>
        /// Packing state for one board. CurX is the cursor along the length in the current row,
        /// CurrentRowY is where that row starts across the board, and CurrentRowHeight is the
        /// widest part plus extra in the row so far.
        /// </summary>
        private sealed class ActiveBoard
        {
            public Sheet Sheet { get; } = new Sheet();
            public double StockWidth { get; }
            public double UsableWidth { get; }
            public double CurX { get; set; }
            public double CurrentRowY { get; set; }
            public double CurrentRowHeight { get; set; }
            public double MaxLengthX { get; }
            public double BoardStartTrim { get; }

            public ActiveBoard(double stockWidth, double boardLength,
                double boardStartTrim, double boardEndTrim, double edgeTrim = 0)
            {
                StockWidth = stockWidth;
                // Edge trim counts on both sides and a negative trim counts as 0; a board narrower
                // than both trims gets 0 usable width.
                UsableWidth = Math.Max(0, stockWidth - 2.0 * Math.Max(0, edgeTrim));
                BoardStartTrim = boardStartTrim;
                // Parts must end by the length minus the end trim, and the limit never falls below
                // the start trim. A 96" board with a 1" start trim and a 2" end trim leaves cuts
                // from 1 to 94.
                MaxLengthX = Math.Max(boardStartTrim, boardLength - boardEndTrim);
                CurX = boardStartTrim;
            }
        }

        private static void OptimizeWithStock(LumberBracket bracket, double kerf,
            List<StockBoard> availableStock, List<Part> unplacedOverall)
        {
            if (bracket.Parts.Count == 0) return;

            var unplaced = bracket.Parts.OrderByDescending(p => p.Width * p.Height).ToList();
            var sortedStock = availableStock.OrderBy(s => s.Width * s.Length).ToList();

            foreach (var stock in sortedStock.ToList())
            {
                for (int i = 0; i < stock.Qty; i++)
                {
                    if (!unplaced.Any()) break;

                    var sheet = new Sheet();
                    double curX = 0, curY = 0, rowMaxH = 0;

                    foreach (var p in unplaced.ToList())
                    {
                        if ((curX + p.Height) <= stock.Length && (curY + p.Width) <= stock.Width)
                        {
                            p.X = curX; p.Y = curY; p.Rotated = false;
                            sheet.PlacedParts.Add(p);
                            curX += p.Height + kerf;
                            rowMaxH = Math.Max(rowMaxH, p.Width);
                            unplaced.Remove(p);
                        }
                        else if (p.Height <= stock.Length && (curY + rowMaxH + kerf + p.Width) <= stock.Width)
                        {
                            curY += rowMaxH + kerf;
                            curX = 0; rowMaxH = 0;
                            if ((curX + p.Height) <= stock.Length && (curY + p.Width) <= stock.Width)
                            {
                                p.X = curX; p.Y = curY; p.Rotated = false;
                                sheet.PlacedParts.Add(p);
                                curX += p.Height + kerf;
                                rowMaxH = p.Width;
                                unplaced.Remove(p);
                            }
                        }
                    }
                    if (sheet.PlacedParts.Count > 0)
                        bracket.Boards.Add(sheet);
                }
            }
            unplacedOverall.AddRange(unplaced);
        }

        private static void OptimizeBracket(LumberBracket bracket, double kerf,
            double extraW = 0, double extraL = 0,
            double boardStartTrim = 0, double boardEndTrim = 0, double crosscutGap = 0)
        {
            if (bracket.Parts.Count == 0) return;

            var unplaced = bracket.Parts.OrderByDescending(p => p.Width * p.Height).ToList();
            double lengthDim = bracket.BoardLength;
            double widthDim = bracket.Width;
            double maxCut = Math.Max(boardStartTrim, lengthDim - boardEndTrim);

            while (unplaced.Any())
            {
                var sheet = new Sheet();
                double curX = boardStartTrim, curY = 0, rowMaxH = 0;
                bool cutMade = false;

                foreach (var p in unplaced.ToList())
                {
                    if ((curX + p.Height + extraL) <= maxCut && (curY + p.Width + extraW) <= widthDim)
                    {
                        p.X = curX;
                        p.Y = curY;
                        p.Rotated = false;
                        sheet.PlacedParts.Add(p);
                        curX += p.Height + extraL + kerf + Math.Max(0, crosscutGap);
                        rowMaxH = Math.Max(rowMaxH, p.Width + extraW);
                        unplaced.Remove(p);
                        cutMade = true;
                    }
                    else if ((boardStartTrim + p.Height + extraL) <= maxCut && (curY + rowMaxH + kerf + p.Width + extraW) <= widthDim)
                    {
                        curY += rowMaxH + kerf;
                        curX = boardStartTrim;
                        rowMaxH = 0;
                        if ((curX + p.Height + extraL) <= maxCut && (curY + p.Width + extraW) <= widthDim)
                        {
                            p.X = curX;
                            p.Y = curY;
                            p.Rotated = false;
                            sheet.PlacedParts.Add(p);
                            curX += p.Height + extraL + kerf + Math.Max(0, crosscutGap);
                            rowMaxH = (p.Width + extraW);
                            unplaced.Remove(p);
                            cutMade = true;
                        }
                    }
                }

                if (!cutMade) break;
                bracket.Boards.Add(sheet);
            }
        }

        /// <summary>
        /// Packs all parts onto the listed stock instead of bracketed widths. Stock sizes are used
        /// smallest area first, up to Qty boards each, and one pass per board places each remaining
        /// part in the current row or a new row. Boards of equal width and length share one
        /// bracket.
        /// </summary>
        public static PackingResult OptimizeCuts(List<Part> parts, List<StockBoard> stockBoards,
            double kerf = 0.125, double extraW = 0, double extraL = 0,
            double boardStartTrim = 0, double boardEndTrim = 0, double crosscutGap = 0,
            double edgeTrim = 0)
        {
            // Largest area first, so big parts claim space on each board before small ones fill
            // the gaps.
            var unplaced = parts.Select(p => p.Clone()).OrderByDescending(p => p.Width * p.Height).ToList();
            var results = new PackingResult { IsLinear = true };

            foreach (var stock in stockBoards.OrderBy(s => s.Width * s.Length).ToList())
            {
                for (int i = 0; i < stock.Qty; i++)
                {
                    // Once every part is placed, the remaining quantity of this size and of larger
                    // sizes is left unused.
                    if (!unplaced.Any()) break;
                    var sheet = new Sheet();
                    // Same cut limit as ActiveBoard: stock length minus the end trim, never below
                    // the start trim.
                    double maxCut = Math.Max(boardStartTrim, stock.Length - boardEndTrim);
                    double curX = boardStartTrim, curY = 0, rowMaxH = 0;

                    // Iterating a copy lets placed parts be removed from unplaced mid-loop. A part
                    // that fits neither the row nor a new row is skipped and tried on the next
                    // board.
                    foreach (var p in unplaced.ToList())
                    {
                        // Width is checked against usableW, the stock width minus an edge trim on
                        // each side; 6" stock with a 0.125" trim allows 5.75".
                        if ((curX + p.Height + extraL) <= maxCut && (curY + p.Width + extraW) <= usableW(stock))
                        {
                            p.X = curX; p.Y = curY;
                            sheet.PlacedParts.Add(p);
                            curX += p.Height + extraL + kerf + Math.Max(0, crosscutGap);
                            rowMaxH = Math.Max(rowMaxH, p.Width + extraW);
                            unplaced.Remove(p);
                        }
                        else if ((boardStartTrim + p.Height + extraL) <= maxCut && (curY + rowMaxH + kerf + p.Width + extraW) <= usableW(stock))
                        {
                            curY += rowMaxH + kerf;
                            curX = boardStartTrim;
                            rowMaxH = 0;
                            if ((curX + p.Height + extraL) <= maxCut && (curY + p.Width + extraW) <= usableW(stock))
                            {
                                p.X = curX; p.Y = curY;
                                sheet.PlacedParts.Add(p);
                                curX += p.Height + extraL + kerf + Math.Max(0, crosscutGap);
                                rowMaxH = (p.Width + extraW);
                                unplaced.Remove(p);
                            }
                        }
                    }
                    if (sheet.PlacedParts.Count > 0)
                    {
                        // Boards of the same stock size are collected under one bracket, found by
                        // exact width and length.
                        var bracket = results.Brackets.FirstOrDefault(b => b.Width == stock.Width && b.BoardLength == stock.Length);
                        if (bracket == null)
                        {
                            bracket = new LumberBracket { Name = "Optimized Cut", Width = stock.Width, BoardLength = stock.Length };
                            results.Brackets.Add(bracket);
                        }
                        bracket.Boards.Add(sheet);
                    }
                }
            }
            // A local function is in scope throughout its method, so the earlier calls to it are
            // valid.
            double usableW(StockBoard s) => Math.Max(0, s.Width - 2.0 * Math.Max(0, edgeTrim));
            // Parts that fit no board of any listed size are reported here.
            results.UnplacedParts.AddRange(unplaced);
            return results;
        }
    }
}
