/*
 * Packs rectangular parts onto plywood sheets and checks the finished layouts for table-saw
 * cuttability. OptimizeMultiStrategy either sends a config-driven job through OptimizeWithConfig,
 * or runs four packers (MaxRects, two shelf orders and a shuffled shelf) on cloned parts and keeps
 * one result, ranked by clear-cut compliance, used area, unplaced count, cut coverage, yield and
 * sheet count. Every packer fills in-house sheets first, filtered by material species, then opens
 * standard sheets until the parts run out or a fresh sheet accepts nothing; whatever is left then
 * goes to UnplacedParts. Placement writes X, Y, Width, Height and Rotated directly onto the Part
 * objects. The public lane and guide methods read those placements and find kerf-wide cut lines
 * that touch no part.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuareTro.Models;

namespace QuareTro.Services
{
    /// <summary>
    /// Every member is static and the only shared field is a constant, so each call carries its
    /// state in its parameters and in the Part, Sheet and Rect objects it changes.
    /// </summary>
    public class PlywoodOptimizer
    {
        /// <summary>
        /// Geometric tolerance of 1/64 of a sheet unit. It is used for fit tests, leftover cutoffs
        /// and comparing total used area between strategies, and any leftover no larger than this
        /// counts as nothing.
        /// </summary>
        private const double geomTol = 0.015625;

        /// <summary>
        /// Multi-strategy optimization using 4 different approaches.
        /// Max Rect, Largest-First, First-Fit, and Shuffled. Selects best by yield and sheet count.
        /// Respects CutStrategyConfig for table saw constraints when provided.
        /// </summary>
        public static PackingResult OptimizeMultiStrategy(
            List<Part> parts,
            double sheetWidth,
            double sheetHeight,
            double kerf,
            double edgeTrim,
            bool manualSaw = false,
            bool allowRotation = true,
            CutStrategyConfig config = null,
            List<Sheet> inHouseSheets = null)
        {
            // Turns the single trim value into equal trims on all four edges with
            // SheetEdgeTrims.Uniform, then passes everything to the per-edge overload.
            return OptimizeMultiStrategy(
                parts,
                sheetWidth,
                sheetHeight,
                kerf,
                SheetEdgeTrims.Uniform(edgeTrim),
                manualSaw,
                allowRotation,
                config,
                inHouseSheets);
        }

        /// <summary>
        /// Main entry. A non-null config goes to OptimizeWithConfig first. If there is no config,
        /// or that call returns null, the four generic strategies compete and the best-ranked
        /// result is returned with the trims stamped on it.
        /// </summary>
        public static PackingResult OptimizeMultiStrategy(
            List<Part> parts,
            double sheetWidth,
            double sheetHeight,
            double kerf,
            SheetEdgeTrims edgeTrims,
            bool manualSaw = false,
            bool allowRotation = true,
            CutStrategyConfig config = null,
            List<Sheet> inHouseSheets = null)
        {
            // When user provides a config, use it directly (table saw path)
            if (config != null)
            {
                // The config's trims replace the caller's edgeTrims for the rest of the method, so
                // the fallback strategies below also pack against the saw-constrained trims.
                edgeTrims = config.GetSawConstrainedTrims();
                var cfgResult = OptimizeWithConfig(parts, sheetWidth, sheetHeight, kerf, edgeTrims, config, inHouseSheets);
                if (cfgResult != null)
                {
                    // Stamps the trims that were actually used onto the result, so EdgeTrims and
                    // the averaged EdgeTrim match the layout.
                    ApplyTrimMetadata(cfgResult, edgeTrims);
                    return cfgResult;
                }
            }

            // Fallback: run all strategies and pick best
            var strategies = new List<Func<List<Part>, PackingResult>>
            {
                // 1. Max Rect (Fast & Efficient)
                (p) => OptimizeMaxRects(p, sheetWidth, sheetHeight, kerf, edgeTrims, allowRotation, inHouseSheets),

                // 2. Largest-First (Handles mixed sizes better)
                (p) => OptimizeLargestFirst(p, sheetWidth, sheetHeight, kerf, edgeTrims, allowRotation, inHouseSheets),

                // 3. First-Fit (Input order)
                (p) => OptimizeFirstFit(p, sheetWidth, sheetHeight, kerf, edgeTrims, allowRotation, inHouseSheets),

                // 4. Shuffled (Random order)
                (p) => OptimizeShuffled(p, sheetWidth, sheetHeight, kerf, edgeTrims, allowRotation, inHouseSheets)
            };

            // This is an area-based lower bound on sheet count. A value of -1 (in-house stock
            // present, or no usable area) turns off the early exit below. A value of 0 (no parts)
            // lets an empty result end the loop at once.
            var theoreticalMinSheets = GetTheoreticalMinimumSheetCount(parts, sheetWidth, sheetHeight, edgeTrims, inHouseSheets);
            // manualSaw turns both clear-cut preferences on whatever the config says. With a null
            // config they come from manualSaw alone.
            bool prioritizeSafeCuts = manualSaw || (config?.PrioritizeSafeCuts ?? false);
            bool requireFullSheetCuts = manualSaw || (config?.RequireFullRipAndCrosscutPerSheet ?? false);

            // bestArea starts at -1 so that any first area, even 0, counts as larger. The first
            // result is accepted anyway through the best == null branch.
            PackingResult best = null;
            double bestArea = -1;

            foreach (var strategy in strategies)
            {
                // Each strategy gets its own list built from Clone() of every part. This is needed
                // because every packer writes X, Y, Width, Height and Rotated onto the parts it
                // places, and swaps Width and Height when it rotates one.
                var partsCopy = parts.Select(p => p.Clone()).ToList();
                var r = strategy(partsCopy);
                // RunTime records the moment this strategy finished, not how long it took.
                r.RunTime = DateTime.Now;

                // Clean up empty sheets
                r.Sheets.RemoveAll(s => s.PlacedParts.Count == 0);

                // Total material area actually used
                double totalArea = r.Sheets.Sum(s => s.UsedArea);
                int unplaced = r.UnplacedParts?.Count ?? 0;
                // When there is no best yet, int.MaxValue makes any unplaced count compare as
                // fewer.
                int bestUnplaced = best == null ? int.MaxValue : (best.UnplacedParts?.Count ?? 0);

                // When full-sheet cuts are not required, both flags are true once best exists, so
                // this tier never decides and the ranking moves on to area.
                bool rFullyClearSheets = !requireFullSheetCuts || HasRequiredClearCutsOnAllSheets(r, sheetWidth, sheetHeight, edgeTrims, kerf);
                bool bestFullyClearSheets = best != null && (!requireFullSheetCuts || HasRequiredClearCutsOnAllSheets(best, sheetWidth, sheetHeight, edgeTrims, kerf));

                // Prefer results with clear full-sheet cuts for manual saw.
                bool isBetter = false;
                // Ranking, where the first difference wins: clear-cut compliance when required;
                // then used area larger by more than geomTol; then fewer unplaced parts at equal
                // area; then, at equal area and unplaced count, clear-cut coverage, yield and
                // sheet count in safe-cut mode, or yield and sheet count otherwise. A candidate
                // that ties every tier keeps the earlier result, so strategy order settles full
                // ties.
                if (best == null)
                {
                    isBetter = true;
                }
                else if (rFullyClearSheets && !bestFullyClearSheets)
                {
                    isBetter = true;
                }
                else if (!rFullyClearSheets && bestFullyClearSheets)
                {
                    isBetter = false;
                }
                else if (totalArea > bestArea + geomTol)
                {
                    isBetter = true;
                }
                else if (Math.Abs(totalArea - bestArea) < geomTol && unplaced < bestUnplaced)
                {
                    isBetter = true;
                }
                else if (Math.Abs(totalArea - bestArea) < geomTol && unplaced == bestUnplaced)
                {
                    // Example: coverage of 2 out of 3 sheets (about 0.667) beats 1 out of 2 (0.5)
                    // outright. At equal coverage the higher Yield wins, and at equal Yield the
                    // result with fewer sheets wins.
                    if (prioritizeSafeCuts)
                    {
                        var candidateCoverage = GetClearCutCoverage(r, sheetWidth, sheetHeight, edgeTrims, kerf);
                        var bestCoverage = GetClearCutCoverage(best, sheetWidth, sheetHeight, edgeTrims, kerf);
                        if (candidateCoverage > bestCoverage + Tolerances.Score)
                            isBetter = true;
                        else if (Math.Abs(candidateCoverage - bestCoverage) < Tolerances.Score)
                        {
                            if (r.Yield > best.Yield + Tolerances.Score)
                                isBetter = true;
                            else if (Math.Abs(r.Yield - best.Yield) < Tolerances.Score && r.Sheets.Count < best.Sheets.Count)
                                isBetter = true;
                        }
                    }
                    else if (r.Yield > best.Yield + Tolerances.Score)
                        isBetter = true;
                    else if (Math.Abs(r.Yield - best.Yield) < Tolerances.Score && r.Sheets.Count < best.Sheets.Count)
                        isBetter = true;
                }

                if (isBetter)
                {
                    best = r;
                    bestArea = totalArea;
                }

                // Stops once the best result places every part within the area-based sheet bound.
                // Later strategies are then skipped, including the random Shuffled one.
                if (IsAtTheoreticalBest(best, theoreticalMinSheets))
                    break;
            }
            // best is null only if no strategy ran. Otherwise the final trims are stamped onto it.
            if (best != null)
                ApplyTrimMetadata(best, edgeTrims);

            return best;
        }

        /// <summary>
        /// Legacy method for backward compatibility.
        /// </summary>
        public static PackingResult OptimizeSheet(
            List<Part> parts,
            double sheetWidth,
            double sheetHeight,
            double kerf,
            double edgeTrim = 0.0,
            bool manualSaw = false,
            bool allowRotation = true)
        {
            // Older signature kept as a thin wrapper. It passes no config and no in-house stock,
            // so it always takes the four-strategy path.
            return OptimizeMultiStrategy(
                parts,
                sheetWidth,
                sheetHeight,
                kerf,
                edgeTrim,
                manualSaw,
                allowRotation);
        }

        /// <summary>
        /// Stores the per-edge trims and also their mean as the single EdgeTrim value; for example,
        /// trims of 1, 1, 0.5 and 0.5 give 0.75.
        /// </summary>
        private static void ApplyTrimMetadata(PackingResult r, SheetEdgeTrims trim)
        {
            r.EdgeTrims = trim;
            r.EdgeTrim = (trim.Left + trim.Right + trim.Top + trim.Bottom) / 4.0;
        }
        /// <summary>Whether this part may be rotated 90°, based on grain rules and config.</summary>
        private static bool CanRotate(Part p, bool allowRotation, CutStrategyConfig config)
        {
            // Rotation is refused, in this order, when it is disabled globally, when the part has
            // visible grain, or when the config asks to match grain and the part names a direction
            // other than empty or "None" (compared case-insensitively). A null config skips only
            // the last test.
            if (!allowRotation) return false;
            if (p.HasVisibleGrain) return false;
            if (config != null && config.MatchGrainDirection && !string.IsNullOrEmpty(p.GrainDirection)
                && !p.GrainDirection.Equals("None", StringComparison.OrdinalIgnoreCase))
                return false;
            return true;
        }

        #region Strategy 2: Largest-First

        /// <summary>
        /// Shelf packing over parts that OrderPartsAdaptive has sorted by largest area first in
        /// MinimizeWaste mode, with gap reuse turned on.
        /// </summary>
        private static PackingResult OptimizeLargestFirst(List<Part> parts, double sw, double sh, double kerf,
            SheetEdgeTrims trim, bool allowRotation, List<Sheet> inHouseSheets = null)
        {
            var r = OptimizeShelf(OrderPartsAdaptive(parts, sw, sh, allowRotation, OptimizationPriority.MinimizeWaste, preferLargestFirst: true),
                sw, sh, kerf, trim, allowRotation, inHouseSheets, minimizeGaps: true);
            r.StrategyName = "Largest-First";
            return r;
        }

        #endregion

        #region Strategy 3: First-Fit

        private static PackingResult OptimizeFirstFit(List<Part> parts, double sw, double sh, double kerf,
            SheetEdgeTrims trim, bool allowRotation, List<Sheet> inHouseSheets = null)
        {
            // Shelf packing in the caller's order. minimizeGaps takes OptimizeShelf's default of
            // true, so gap reuse is on here too.
            var r = OptimizeShelf(parts, sw, sh, kerf, trim, allowRotation, inHouseSheets);
            r.StrategyName = "First-Fit";
            return r;
        }

        #endregion

        #region Strategy 4: Shuffled

        private static PackingResult OptimizeShuffled(List<Part> parts, double sw, double sh, double kerf,
            SheetEdgeTrims trim, bool allowRotation, List<Sheet> inHouseSheets = null)
        {
            // The Random is unseeded, so each call can give a different order and a different
            // result; ordering by random keys produces the shuffle.
            var rng = new Random();
            var r = OptimizeShelf(parts.OrderBy(a => rng.Next()).ToList(), sw, sh, kerf, trim, allowRotation, inHouseSheets);
            r.StrategyName = "Shuffled";
            return r;
        }

        #endregion

        #region Strategy 1: Shelf-Based
        
        /// <summary>
        /// Shelf-based optimization. Iterates across sheets until all parts are placed or
        /// no further progress can be made (e.g. parts that do not fit on any sheet).
        /// </summary>
        private static PackingResult OptimizeShelf(
            List<Part> remainingParts,
            double sw,
            double sh,
            double kerf,
            SheetEdgeTrims trim,
            bool allowRotation,
            List<Sheet> inHouseSheets = null,
            bool minimizeGaps = true,
            CutStrategyConfig config = null)
        {
            // The result carries the standard sheet size even when in-house sheets of other sizes
            // are used. Those sheets keep their own size in CustomWidth and CustomHeight.
            var r = new PackingResult { SheetWidth = sw, SheetHeight = sh };
            ApplyTrimMetadata(r, trim);

            // Work on a mutable copy of the parts list
            var toPlaceList = new List<Part>(remainingParts);
            // Without a config, a default one is built that carries minimizeGaps. When a config is
            // given, its MinimizeGaps overrides the argument.
            if (config == null)
                config = new CutStrategyConfig { MinimizeGaps = minimizeGaps };
            minimizeGaps = config.MinimizeGaps;

            // Fill in-house sheets first (Preference to scrap)
            if (inHouseSheets != null && inHouseSheets.Count > 0)
            {
                // Each in-house stock gets one fresh Sheet, packed only with parts whose species
                // matches it or is blank. A stock size left null falls back to the standard
                // dimension. Stock that receives no parts is dropped rather than reported.
                foreach (var stock in inHouseSheets)
                {
                    var inHouse = new Sheet { 
                        CustomWidth = stock.CustomWidth, 
                        CustomHeight = stock.CustomHeight, 
                        IsInHouse = true,
                        MaterialSpecies = stock.MaterialSpecies
                    };
                    double effW = stock.CustomWidth ?? sw;
                    double effH = stock.CustomHeight ?? sh;
                    PackOntoShelfSheet(inHouse, effW, effH, trim, kerf, allowRotation, minimizeGaps, config, toPlaceList, inHouse.MaterialSpecies);
                    if (inHouse.PlacedParts.Count > 0)
                        r.Sheets.Add(inHouse);
                }
            }

            // Standard sheets are opened until the list is empty. PackOntoShelfSheet removes
            // placed parts from toPlaceList, so the drop in count is the number placed.
            while (toPlaceList.Count > 0)
            {
                var sheet = new Sheet();
                int countBefore = toPlaceList.Count;

                PackOntoShelfSheet(sheet, sw, sh, trim, kerf, allowRotation, minimizeGaps, config, toPlaceList);

                int placed = countBefore - toPlaceList.Count;
                // A fresh standard sheet has no material filter, so zero placements means this
                // packer could not put any remaining part on an empty standard sheet. Stopping
                // here prevents an endless loop.
                if (placed == 0)
                {
                    // Nothing could be placed on a fresh sheet — remaining parts are unplaceable
                    r.UnplacedParts.AddRange(toPlaceList);
                    break;
                }

                r.Sheets.Add(sheet);
            }
            return r;
        }

        /// <summary>
        /// Makes a single pass over the eligible parts in list order. A cursor (x, y) and the
        /// current shelf height h start at the top-left trim corner. Each part tries, in order, the
        /// reusable gaps recorded in sheet.Shelves, then the current shelf, then a new shelf
        /// further down. A part that fails all three stays in toPlace for a later sheet and is not
        /// retried on this one.
        /// </summary>
        private static void PackOntoShelfSheet(Sheet sheet, double sW, double sH, SheetEdgeTrims trim, double kerf, bool allowRotation, bool minimizeGaps, CutStrategyConfig config, List<Part> toPlace, string materialFilter = null)
        {
            double sheetRight = sW - trim.Right;
            double sheetBottom = sH - trim.Bottom;
            double x = trim.Left, y = trim.Top, h = 0;
            var currentShelfParts = new List<Part>();

            // Build list of indices that can go on this sheet
            var eligible = BuildMaterialIndexList(toPlace, materialFilter);
            // No part matches the sheet's species filter, so the sheet stays empty.
            if (eligible.Count == 0) return;

            // The queue is a separate list, so removing placed parts from it (with i-- to stay on
            // the next entry) does not disturb toPlace, which belongs to the caller.
            var shelfQueue = new List<Part>(eligible.Count);
            foreach (int idx in eligible)
                shelfQueue.Add(toPlace[idx]);

            for (int i = 0; i < shelfQueue.Count; i++)
            {
                var p = shelfQueue[i];
                bool canRot = CanRotate(p, allowRotation, config);
                bool placedGap = false;

                // Gap reuse: the first recorded gap in list order that takes the part, rotated if
                // allowed, wins. TryPlace treats the gap's right and bottom edges as limits.
                if (minimizeGaps)
                {
                    for (int gIdx = 0; gIdx < sheet.Shelves.Count; gIdx++)
                    {
                        var gap = sheet.Shelves[gIdx];
                        double rx, ry;
                        if (TryPlace(p, gap.X, gap.Y, gap.X + gap.Width, gap.Y + gap.Height, canRot, out rx, out ry))
                        {
                            // When DisableNonGuillotineGaps is set, only gaps flagged as a shelf's
                            // right-hand remainder, or as the full-width strip below the shelves,
                            // may be used. Pockets next to shorter parts are skipped.
                            if (!config.DisableNonGuillotineGaps || gap.IsShelfRemainder || gap.IsTopRemainder)
                            {
                                p.X = gap.X; p.Y = gap.Y; p.Width = rx; p.Height = ry;
                                sheet.PlacedParts.Add(p);
                                toPlace.Remove(p);
                                shelfQueue.RemoveAt(i--);
                                sheet.Shelves.RemoveAt(gIdx);

                                // Split gap into leftover pieces (clear kerf between pieces). A used
                                // bottom strip becomes the current shelf, which takes over its leftovers,
                                // also when a failed new shelf has moved the empty shelf line into it.
                                bool continuesShelf = gap.IsTopRemainder;
                                // Splitting an ordinary gap: the strip to the right of the part,
                                // as tall as the part, goes back at the same list position and
                                // keeps the gap's shelf-remainder flag. The strip below the part,
                                // as wide as the part, goes to the end of the list. Example: a
                                // 30×10 gap and a 12×6 part with kerf 0.125 leave a 17.875×6 right
                                // strip and a 12×3.875 lower strip.
                                if (!continuesShelf && gap.Width - (rx + kerf) > geomTol)
                                    sheet.Shelves.Insert(gIdx, new Rect(gap.X + rx + kerf, gap.Y, gap.Width - (rx + kerf), ry, gap.IsShelfRemainder, false));
                                if (!continuesShelf && gap.Height - (ry + kerf) > geomTol)
                                    sheet.Shelves.Add(new Rect(gap.X, gap.Y + ry + kerf, rx, gap.Height - (ry + kerf), false, false));

                                // If we used the top remainder, update the current shelf geometry to match it
                                if (continuesShelf)
                                {
                                    // Using the strip below the shelves opens a new shelf at the
                                    // strip's top edge. The part becomes its first member, and the
                                    // cursor sits one kerf past the part.
                                    y = gap.Y;
                                    x = gap.X + rx + kerf; // Continue the shelf to the right of the part
                                    h = ry;
                                    currentShelfParts.Clear();
                                    currentShelfParts.Add(p);

                                    // Remove the old final row. A cut must leave kerf on both sides.
                                    double lastRowStart = y + h + kerf;
                                    // Example: the shelf starts at y = 20.125 with h = 10 and kerf
                                    // 0.125, so the next strip starts at 30.25; with a bottom
                                    // limit of 47.5 it is 17.25 tall. If the height would be 1/64
                                    // or less, no strip is added and none are removed.
                                    double lastH = sheetBottom - lastRowStart;
                                    if (lastH > geomTol)
                                    {
                                        // Every strip flagged as the bottom remainder is dropped
                                        // before the new one is added, so afterwards only the
                                        // freshly computed strip carries that flag.
                                        sheet.Shelves.RemoveAll(s => s.IsTopRemainder);
                                        sheet.Shelves.Add(new Rect(trim.Left, lastRowStart, sW - trim.Left - trim.Right, lastH, false, true));
                                    }
                                }
                                placedGap = true;
                                break;
                            }
                        }
                    }
                }

                if (placedGap) continue;

                // 3. Try current shelf (bottom-left driven)
                double rw, rh;
                // Current shelf: the part must fit between the cursor and the right and bottom
                // trim limits. A taller part makes the shelf grow and raises h.
                if (TryPlace(p, x, y, sheetRight, sheetBottom, canRot, out rw, out rh))
                {
                    p.X = x; p.Y = y; p.Width = rw; p.Height = rh;
                    x += rw + kerf;
                    // When h rises, any bottom strip starting above the new shelf bottom plus kerf
                    // is removed. A replacement strip is added only if something was removed and
                    // room remains. Because removal happens first, the strip is dropped even when
                    // no room is left.
                    h = Math.Max(h, rh);
                    // A taller part pushes the bottom strip of this shelf down.
                    if (minimizeGaps && sheet.Shelves.RemoveAll(s => s.IsTopRemainder && s.Y < y + h + kerf - geomTol) > 0 && sheetBottom - (y + h + kerf) > geomTol)
                        sheet.Shelves.Add(new Rect(trim.Left, y + h + kerf, sW - trim.Left - trim.Right, sheetBottom - (y + h + kerf), false, true));
                    sheet.PlacedParts.Add(p);
                    currentShelfParts.Add(p);
                    toPlace.Remove(p);
                    shelfQueue.RemoveAt(i--);
                    continue;
                }

                // 4. Start new shelf (only if it helps vertically)
                double nextY = y + h + kerf;
                // A new shelf is opened only if the part's shorter side fits below it; this is a
                // quick check before the real TryPlace. With h = 0 (an empty shelf), nextY is y +
                // kerf, so each failure on an empty shelf lowers the cursor by one kerf.
                if (nextY + Math.Min(p.Width, p.Height) <= sheetBottom)
                {
                    // If we are starting a new shelf, commit side/top gaps from the old shelf.
                    if (minimizeGaps)
                    {
                        // Before leaving a shelf, its unused right end, as tall as the shelf, is
                        // recorded with the shelf-remainder flag.
                        if (sheetRight - x > geomTol)
                            sheet.Shelves.Add(new Rect(x, y, sheetRight - x, h, true, false));

                        // Each part shorter than the shelf leaves a pocket from its bottom edge
                        // plus kerf down to the shelf bottom. For example, h = 20, a part 12 tall
                        // and kerf 0.125 give a pocket 7.875 tall and as wide as the part.
                        foreach (var cp in currentShelfParts)
                        {
                            if (cp.Height < h - geomTol)
                                sheet.Shelves.Add(new Rect(cp.X, cp.Y + cp.Height + kerf, cp.Width, h - (cp.Height + kerf)));
                        }
                    }

                    // The cursor moves to the new shelf even if the part then fails TryPlace (for
                    // example, because it is too wide). Later parts in the queue start on that
                    // empty shelf.
                    x = trim.Left; y = nextY; h = 0;
                    currentShelfParts.Clear();
                    if (TryPlace(p, x, y, sheetRight, sheetBottom, canRot, out rw, out rh))
                    {
                        p.X = x; p.Y = y; p.Width = rw; p.Height = rh;
                        x += rw + kerf;
                        h = Math.Max(h, rh);
                        sheet.PlacedParts.Add(p);
                        currentShelfParts.Add(p);
                        toPlace.Remove(p);
                        shelfQueue.RemoveAt(i--);

                        // Calculate the permanent last-row remainder (below the new shelf height)
                        if (minimizeGaps)
                        {
                            // After the first part lands on a new shelf, the full-width strip
                            // below it replaces any earlier one. It runs from the shelf bottom
                            // plus kerf down to the bottom trim, and it stays usable when
                            // DisableNonGuillotineGaps is set.
                            double lastRowStart = y + h + kerf;
                            double lastH = sheetBottom - lastRowStart;
                            if (lastH > geomTol)
                            {
                                sheet.Shelves.RemoveAll(s => s.IsTopRemainder);
                                sheet.Shelves.Add(new Rect(trim.Left, lastRowStart, sW - trim.Left - trim.Right, lastH, false, true));
                            }
                        }
                    }
                }
            }
        }
        #endregion

        #region Strategy: Column-Based (Vertical Rip)
        
        /// <summary>
        /// Column-based optimization.
        /// Parts stack vertically in columns instead of horizontally in shelves.
        /// Produces cuts perpendicular to the primary row direction.
        /// </summary>
        private static PackingResult OptimizeColumn(
            List<Part> remainingParts,
            double sw,
            double sh,
            double kerf,
            SheetEdgeTrims trim,
            bool allowRotation,
            List<Sheet> inHouseSheets = null,
            bool minimizeGaps = true,
            CutStrategyConfig config = null)
        {
            // Runs the same loop as OptimizeShelf, with PackOntoColumnSheet as the per-sheet
            // packer: in-house stock first, then standard sheets until a fresh one takes nothing.
            var r = new PackingResult { SheetWidth = sw, SheetHeight = sh };
            ApplyTrimMetadata(r, trim);
            var toPlaceList = new List<Part>(remainingParts);
            // Same config rule as OptimizeShelf: the config's MinimizeGaps wins over the argument
            // whenever a config is given.
            if (config == null)
                config = new CutStrategyConfig { MinimizeGaps = minimizeGaps };
            minimizeGaps = config.MinimizeGaps;

            if (inHouseSheets != null && inHouseSheets.Count > 0)
            {
                foreach (var stock in inHouseSheets)
                {
                    var inHouse = new Sheet { CustomWidth = stock.CustomWidth, CustomHeight = stock.CustomHeight, IsInHouse = true, MaterialSpecies = stock.MaterialSpecies };
                    double effW = stock.CustomWidth ?? sw;
                    double effH = stock.CustomHeight ?? sh;
                    PackOntoColumnSheet(inHouse, effW, effH, trim, kerf, allowRotation, minimizeGaps, config, toPlaceList, inHouse.MaterialSpecies);
                    if (inHouse.PlacedParts.Count > 0) r.Sheets.Add(inHouse);
                }
            }

            while (toPlaceList.Count > 0)
            {
                var sheet = new Sheet();
                int countBefore = toPlaceList.Count;
                PackOntoColumnSheet(sheet, sw, sh, trim, kerf, allowRotation, minimizeGaps, config, toPlaceList);
                // Zero placements on a fresh sheet ends the loop, and all leftover parts become
                // unplaced.
                if (toPlaceList.Count == countBefore) { r.UnplacedParts.AddRange(toPlaceList); break; }
                r.Sheets.Add(sheet);
            }
            return r;
        }

        /// <summary>
        /// Shared vertical-strip packer for table saw column layout.
        /// </summary>
        private static void PackOntoColumnSheet(
            Sheet sheet,
            double sW,
            double sH,
            SheetEdgeTrims trim,
            double kerf,
            bool allowRotation,
            bool minimizeGaps,
            CutStrategyConfig config,
            List<Part> toPlace,
            string materialFilter = null)
        {
            // The shelf logic turned on its side. The cursor moves down a column of width colW,
            // and colW = 0 means the current column is still empty. Gaps are tried first, then the
            // current column, then a new column to the right. As in the shelf packer, each
            // eligible part gets one attempt per sheet.
            double x = trim.Left, y = trim.Top, colW = 0;
            var currentCol = new List<Part>();

            var eligible = BuildMaterialIndexList(toPlace, materialFilter);
            if (eligible.Count == 0) return;

            double sheetRight = sW - trim.Right;
            double sheetBottom = sH - trim.Bottom;

            var columnQueue = new List<Part>(eligible.Count);
            foreach (int idx in eligible)
                columnQueue.Add(toPlace[idx]);

            for (int i = 0; i < columnQueue.Count; i++)
            {
                var p = columnQueue[i];
                bool canRot = CanRotate(p, allowRotation, config);

                bool placedGap = false;
                if (minimizeGaps)
                {
                    for (int gIdx = 0; gIdx < sheet.Shelves.Count; gIdx++)
                    {
                        var gap = sheet.Shelves[gIdx];
                        double rx, ry;
                        if (TryPlace(p, gap.X, gap.Y, gap.X + gap.Width, gap.Y + gap.Height, canRot, out rx, out ry))
                        {
                            if (!config.DisableNonGuillotineGaps || gap.IsShelfRemainder || gap.IsTopRemainder)
                            {
                                p.X = gap.X; p.Y = gap.Y; p.Width = rx; p.Height = ry;
                                sheet.PlacedParts.Add(p);
                                toPlace.Remove(p);
                                columnQueue.RemoveAt(i--);
                                sheet.Shelves.RemoveAt(gIdx);

                                // Split gap into leftover pieces (clear kerf between pieces). A used
                                // side strip becomes the current column, which takes over its leftovers.
                                bool continuesColumn = gap.IsTopRemainder && gap.X >= x + colW - geomTol;
                                // Ordinary gap split, turned on its side: the strip below the
                                // part, as wide as the part, goes back at the same index with the
                                // gap's shelf-remainder flag. The strip to the right, as tall as
                                // the part, is appended.
                                if (!continuesColumn && gap.Height - (ry + kerf) > geomTol)
                                    sheet.Shelves.Insert(gIdx, new Rect(gap.X, gap.Y + ry + kerf, rx, gap.Height - (ry + kerf), gap.IsShelfRemainder, false));
                                if (!continuesColumn && gap.Width - (rx + kerf) > geomTol)
                                    sheet.Shelves.Add(new Rect(gap.X + rx + kerf, gap.Y, gap.Width - (rx + kerf), ry, false, false));

                                // Multiple bottom segments from one strip can all be IsTopRemainder.
                                // Compare by X (column strip).
                                if (continuesColumn)
                                {
                                    // A right-hand strip lying past the current column starts a
                                    // new column at the strip's left edge. The part sits at its
                                    // top, and the cursor moves one kerf below the part.
                                    x = gap.X;
                                    y = gap.Y + ry + kerf;
                                    colW = rx;
                                    currentCol.Clear();
                                    currentCol.Add(p);

                                    // New remainder for the next column — remove other stale strip duplicates.
                                    double lastRowX = x + colW + kerf;
                                    // The next right-hand strip starts one kerf past the column
                                    // and spans the full trimmed height. Example: a column at x =
                                    // 24.125 that is 12 wide, with kerf 0.125, gives a strip from
                                    // 36.25 to the right trim.
                                    double lastW = sheetRight - lastRowX;
                                    if (lastW > geomTol)
                                    {
                                        sheet.Shelves.RemoveAll(s => s.IsTopRemainder);
                                        sheet.Shelves.Add(new Rect(lastRowX, trim.Top, lastW, sH - trim.Top - trim.Bottom, false, true));
                                    }
                                }
                                placedGap = true;
                                break;
                            }
                        }
                    }
                }

                if (placedGap) continue;

                double rw, rh;
                // Inside an open column, a part must fit within the column's width. An empty
                // column may use the whole width up to the right trim.
                double colRight = colW > geomTol ? x + colW : sheetRight;
                if (TryPlace(p, x, y, colRight, sheetBottom, canRot, out rw, out rh))
                {
                    p.X = x; p.Y = y; p.Width = rw; p.Height = rh;
                    y += rh + kerf;
                    // TryPlace is bounded by colRight, so a part in an open column cannot widen
                    // it. For an empty column, colW becomes the first part's width.
                    colW = Math.Max(colW, rw);
                    sheet.PlacedParts.Add(p);
                    currentCol.Add(p);
                    toPlace.Remove(p);
                    columnQueue.RemoveAt(i--);
                    continue;
                }

                // The next column starts one kerf past the current one. If the current column is
                // still empty, the part is retried at the same x.
                double nextX = x + colW + kerf;
                if (colW <= geomTol) nextX = x;
                // The shorter-side check is skipped for an empty column, so that column can try
                // the full sheet width.
                if (nextX + Math.Min(p.Width, p.Height) <= sheetRight || colW <= geomTol)
                {
                    // Closing a non-empty column: the unused space below the cursor, as wide as
                    // the column, gets the shelf-remainder flag. Each narrower part leaves a side
                    // pocket from its right edge plus kerf to the column's right edge.
                    if (minimizeGaps && colW > geomTol)
                    {
                        double freeH = sheetBottom - y;
                        if (freeH > geomTol)
                            sheet.Shelves.Add(new Rect(x, y, colW, freeH, true, false));

                        foreach (var cp in currentCol)
                        {
                            if (cp.Width < colW - geomTol)
                                sheet.Shelves.Add(new Rect(cp.X + cp.Width + kerf, cp.Y, colW - (cp.Width + kerf), cp.Height));
                        }
                    }

                    // The cursor resets to the top of the next column only if the current column
                    // had parts. Unlike the shelf packer, a failure on an empty column does not
                    // shift the cursor by a kerf.
                    if (colW > geomTol)
                    {
                        x = nextX;
                        y = trim.Top;
                        colW = 0;
                        currentCol.Clear();
                    }

                    // This TryPlace is bounded by the sheet's right trim rather than the column,
                    // because a new column's width is set by its first part.
                    if (TryPlace(p, x, y, sheetRight, sheetBottom, canRot, out rw, out rh))
                    {
                        p.X = x; p.Y = y; p.Width = rw; p.Height = rh;
                        y += rh + kerf;
                        colW = Math.Max(colW, rw);
                        sheet.PlacedParts.Add(p);
                        currentCol.Add(p);
                        toPlace.Remove(p);
                        columnQueue.RemoveAt(i--);

                        if (minimizeGaps)
                        {
                            // Calculate the permanent last-column remainder (to the right of the new column width)
                            double lastColX = x + colW + kerf;
                            double lastW = sheetRight - lastColX;
                            if (lastW > geomTol)
                            {
                                // Replaces every strip flagged as the remainder with one
                                // full-height strip to the right of the new column.
                                sheet.Shelves.RemoveAll(s => s.IsTopRemainder);
                                sheet.Shelves.Add(new Rect(lastColX, trim.Top, lastW, sH - trim.Top - trim.Bottom, false, true));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns indices into parts, in list order, rather than the parts themselves. With no
        /// filter every part qualifies. With a filter, parts with a blank species also qualify and
        /// matching ignores case, so a filter of "Oak" admits "oak" and unlabeled parts but not
        /// "Birch".
        /// </summary>
        private static List<int> BuildMaterialIndexList(List<Part> parts, string materialFilter)
        {
            var eligible = new List<int>(parts.Count);
            bool hasFilter = !string.IsNullOrEmpty(materialFilter);
            for (int i = 0; i < parts.Count; i++)
            {
                if (!hasFilter || string.IsNullOrEmpty(parts[i].MaterialSpecies)
                    || parts[i].MaterialSpecies.Equals(materialFilter, StringComparison.OrdinalIgnoreCase))
                    eligible.Add(i);
            }
            return eligible;
        }
        #endregion

        #region Max Rects

        private static PackingResult OptimizeMaxRects(List<Part> parts, double sw, double sh, double kerf, SheetEdgeTrims trim, bool allowRotation, List<Sheet> inHouseSheets = null,
            CutStrategyConfig config = null, bool requireGuillotineSplit = false)
        {
            // MaxRects packing over parts sorted by OrderPartsAdaptive (MinimizeWaste, largest
            // first). The sorted list is new, so only the Part objects are changed, never the
            // input list.
            var r = new PackingResult { SheetWidth = sw, SheetHeight = sh, StrategyName = "MaxRects" };
            ApplyTrimMetadata(r, trim);
            var toPlace = OrderPartsAdaptive(parts, sw, sh, allowRotation, OptimizationPriority.MinimizeWaste, preferLargestFirst: true);

            // A minimum safe piece size in the config above 1/64 switches on the offcut rules.
            // Otherwise minSafe is 0, and LeavesValidOffcut and PruneSlivers do nothing.
            bool clearSafeRules = config != null && config.MinimumSafePieceSize > geomTol;
            double minSafe = clearSafeRules ? config.MinimumSafePieceSize : 0;

            // Fill in-house sheets first
            if (inHouseSheets != null && inHouseSheets.Count > 0)
            {
                foreach (var stock in inHouseSheets)
                {
                    var inHouse = new Sheet { CustomWidth = stock.CustomWidth, CustomHeight = stock.CustomHeight, IsInHouse = true, MaterialSpecies = stock.MaterialSpecies };
                    double effW = stock.CustomWidth ?? sw;
                    double effH = stock.CustomHeight ?? sh;
                    // Each sheet starts with one free rectangle covering the trimmed area, sized
                    // by SheetEdgeTrims.UsableWidth and UsableHeight.
                    inHouse.FreeRects.Add(new Rect(trim.Left, trim.Top, trim.UsableWidth(effW), trim.UsableHeight(effH)));
                    PackOntoMaxRectsSheet(inHouse, kerf, allowRotation, config, toPlace, inHouse.MaterialSpecies,
                        requireGuillotineSplit, minSafe);
                    if (inHouse.PlacedParts.Count > 0) r.Sheets.Add(inHouse);
                }
            }

            while (toPlace.Count > 0)
            {
                var sheet = new Sheet();
                sheet.FreeRects.Add(new Rect(trim.Left, trim.Top, trim.UsableWidth(sw), trim.UsableHeight(sh)));

                int countBefore = toPlace.Count;
                PackOntoMaxRectsSheet(sheet, kerf, allowRotation, config, toPlace, null,
                    requireGuillotineSplit, minSafe);

                if (toPlace.Count == countBefore)
                {
                    // Can not place any more parts
                    r.UnplacedParts.AddRange(toPlace);
                    break;
                }

                r.Sheets.Add(sheet);
            }
            return r;
        }

        /// <summary>
        /// Repeats a global best-fit search until no part fits. Every eligible part is scored
        /// against every free rectangle in both orientations, and the single best pair is placed at
        /// that rectangle's top-left corner. Only a strictly better ScoreBeats result replaces the
        /// current choice, so ties go to the earlier part, the earlier rectangle and the unrotated
        /// orientation.
        /// </summary>
        private static void PackOntoMaxRectsSheet(Sheet sheet, double kerf, bool allowRotation, CutStrategyConfig config, List<Part> toPlace, string materialFilter,
            bool requireGuillotineSplit, double minSafe)
        {
            bool hasFilter = !string.IsNullOrEmpty(materialFilter);

            bool placedAny;
            do
            {
                placedAny = false;
                int bestPartIdx = -1;
                int bestRectIdx = -1;
                bool bestRot = false;

                double bestShortSideLeft = double.MaxValue;
                double bestLongSideLeft = double.MaxValue;
                double bestAreaFit = double.MaxValue;

                for (int i = 0; i < toPlace.Count; i++)
                {
                    var part = toPlace[i];

                    // Same species rule as BuildMaterialIndexList: blank-species parts fit any
                    // stock, and matching ignores case.
                    if (hasFilter && !string.IsNullOrEmpty(part.MaterialSpecies) && !part.MaterialSpecies.Equals(materialFilter, StringComparison.OrdinalIgnoreCase))
                        continue;

                    bool canRot = CanRotate(part, allowRotation, config);

                    for (int j = 0; j < sheet.FreeRects.Count; j++)
                    {
                        var rect = sheet.FreeRects[j];

                        // Normal
                        if (part.Width <= rect.Width + geomTol && part.Height <= rect.Height + geomTol)
                        {
                            // The fit test lets a part exceed the rectangle by up to 1/64, so a
                            // leftover can be slightly negative; a part 24.01 wide in a 24-wide
                            // rectangle gives leftoverHoriz of -0.01.
                            double leftoverHoriz = rect.Width - part.Width;
                            double leftoverVert = rect.Height - part.Height;
                            double shortSideFit = Math.Min(leftoverHoriz, leftoverVert);
                            double longSideFit = Math.Max(leftoverHoriz, leftoverVert);
                            double areaFit = (rect.Width * rect.Height) - (part.Width * part.Height);

                            // A candidate that would leave an offcut thinner than minSafe (but
                            // thicker than dust) is rejected before it is scored.
                            if (LeavesValidOffcut(leftoverHoriz, leftoverVert, minSafe) &&
                                ScoreBeats(shortSideFit, longSideFit, areaFit, bestShortSideLeft, bestLongSideLeft, bestAreaFit))
                            {
                                bestShortSideLeft = shortSideFit;
                                bestLongSideLeft = longSideFit;
                                bestAreaFit = areaFit;
                                bestPartIdx = i;
                                bestRectIdx = j;
                                bestRot = false;
                            }
                        }

                        // Rotate
                        if (canRot && part.Height <= rect.Width + geomTol && part.Width <= rect.Height + geomTol)
                        {
                            double leftoverHoriz = rect.Width - part.Height;
                            double leftoverVert = rect.Height - part.Width;
                            double shortSideFit = Math.Min(leftoverHoriz, leftoverVert);
                            double longSideFit = Math.Max(leftoverHoriz, leftoverVert);
                            // The area is the same after rotation, so areaFit matches the unrotated
                            // case. Only the side leftovers tell the two orientations apart.
                            double areaFit = (rect.Width * rect.Height) - (part.Width * part.Height);

                            if (LeavesValidOffcut(leftoverHoriz, leftoverVert, minSafe) &&
                                ScoreBeats(shortSideFit, longSideFit, areaFit, bestShortSideLeft, bestLongSideLeft, bestAreaFit))
                            {
                                bestShortSideLeft = shortSideFit;
                                bestLongSideLeft = longSideFit;
                                bestAreaFit = areaFit;
                                bestPartIdx = i;
                                bestRectIdx = j;
                                bestRot = true;
                            }
                        }
                    }
                }

                if (bestPartIdx >= 0)
                {
                    var p = toPlace[bestPartIdx];
                    var rect = sheet.FreeRects[bestRectIdx];

                    // Rotation swaps Width and Height on the Part itself, so from here on the
                    // part's size is its placed footprint.
                    if (bestRot)
                    {
                        (p.Width, p.Height) = (p.Height, p.Width);
                        p.Rotated = true;
                    }

                    // Tight bounds for exact physics
                    p.X = rect.X;
                    p.Y = rect.Y;

                    sheet.PlacedParts.Add(p);
                    // Free space is rebuilt in three steps: split every free rectangle that the
                    // part plus kerf overlaps, drop rectangles thinner than minSafe when the rules
                    // apply, then drop rectangles lying inside others. PruneDominated has to
                    // follow SplitRects, because the split produces overlapping maximal
                    // rectangles.
                    SplitRects(sheet.FreeRects, rect, p, kerf, requireGuillotineSplit);
                    if (minSafe > 0)
                        PruneSlivers(sheet.FreeRects, minSafe);
                    PruneDominated(sheet.FreeRects);
                    toPlace.RemoveAt(bestPartIdx);
                    placedAny = true;
                }
            } while (placedAny);
        }

        /// <summary>
        /// False when splitting leaves an offcut smaller than the rule threshold.
        /// Always allows floating-point dust (treated as exactly zero).
        /// </summary>
        private static bool LeavesValidOffcut(double leftW, double leftH, double minSafe)
        {
            // Example with minSafe 3: a leftover of 2 fails, 0.01 passes as dust because it is not
            // above 1/64, and 0 and 5 pass. Negative leftovers caused by the fit tolerance also
            // pass.
            if (minSafe <= 0) return true;
            if (leftW > geomTol && leftW < minSafe) return false;
            if (leftH > geomTol && leftH < minSafe) return false;
            return true;
        }

        /// <summary>
        /// Compares scores in order, treating differences within Tolerances.Score as equal. A
        /// short-side tie passes to the long side, then to area, and a complete tie returns false.
        /// </summary>
        private static bool ScoreBeats(double s, double l, double z,
            double bestS, double bestL, double bestZ)
        {
            // Primary: minimize short-side leftover (guillotine quality).
            if (s < bestS - Tolerances.Score) return true;
            if (s > bestS + Tolerances.Score) return false;

            // Secondary: minimize long-side leftover.
            if (l < bestL - Tolerances.Score) return true;
            if (l > bestL + Tolerances.Score) return false;

            // Tertiary: minimize overall waste.
            return z < bestZ - Tolerances.Score;
        }

        /// <summary>
        /// Walking backwards lets RemoveAt run without skipping entries. A rectangle is removed if
        /// either side is shorter than minSafe by more than 1/64; with minSafe 3, a 2.99×40
        /// rectangle stays and a 2.9×40 one goes.
        /// </summary>
        private static void PruneSlivers(List<Rect> rects, double minSafe)
        {
            for (int i = rects.Count - 1; i >= 0; i--)
            {
                var r = rects[i];
                if (r.Width < minSafe - geomTol || r.Height < minSafe - geomTol)
                    rects.RemoveAt(i);
            }
        }

        /// <summary>
        /// Removes each free rectangle that lies inside another within 1/64 on every edge; each
        /// rectangle is checked against all others. For two equal rectangles, the later one is
        /// removed first because scanning from the end finds its twin, after which the earlier one
        /// has no container, so one copy survives.
        /// </summary>
        private static void PruneDominated(List<Rect> rects)
        {
            for (int i = rects.Count - 1; i >= 0; i--)
            {
                var r1 = rects[i];
                bool isDominated = false;

                for (int j = 0; j < rects.Count; j++)
                {
                    if (i == j) continue;
                    var r2 = rects[j];
                    if (r1.X >= r2.X - geomTol && r1.Y >= r2.Y - geomTol &&
                        r1.X + r1.Width <= r2.X + r2.Width + geomTol &&
                        r1.Y + r1.Height <= r2.Y + r2.Height + geomTol)
                    {
                        isDominated = true;
                        break;
                    }
                }

                if (isDominated)
                {
                    rects.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Treats the placed part as taking its own size plus one kerf to the right and below, and
        /// replaces every free rectangle that this footprint overlaps. Outside guillotine mode, up
        /// to four maximal slabs per rectangle are kept: left of the part (ending one kerf before
        /// it), right of the footprint, above the part and below the footprint, each spanning the
        /// rectangle's full other dimension. New pieces collect in toAdd, so the loop visits only
        /// rectangles that existed before.
        /// </summary>
        private static void SplitRects(List<Rect> freeRects, Rect used, Part p, double kerf, bool guillotineOnly = false)
        {
            double wNeeded = p.Width + kerf;
            double hNeeded = p.Height + kerf;

            var toAdd = new List<Rect>();

            for (int i = 0; i < freeRects.Count; i++)
            {
                var f = freeRects[i];
                if (p.X < f.X + f.Width - geomTol && p.X + wNeeded > f.X + geomTol &&
                    p.Y < f.Y + f.Height - geomTol && p.Y + hNeeded > f.Y + geomTol)
                {
                    // Guillotine mode keeps only the right and lower pieces, and the larger
                    // leftover decides which one spans the whole rectangle. Example: a free 48×48
                    // at the origin, a 10×30 part at the origin and kerf 0.125 give wLeft 37.875
                    // above hLeft 17.875, so the right piece is 37.875×48 and the lower piece is
                    // 10.125×17.875.
                    if (guillotineOnly)
                    {
                        // Shortest-axis split: outer piece spans the shorter leftover dimension
                        double wLeft = Math.Max(0, f.Width - wNeeded);
                        double hLeft = Math.Max(0, f.Height - hNeeded);
                        if (wLeft > hLeft)
                        {
                            if (p.X + wNeeded < f.X + f.Width - geomTol)
                                toAdd.Add(new Rect(p.X + wNeeded, f.Y, f.X + f.Width - (p.X + wNeeded), f.Height));
                            if (p.Y + hNeeded < f.Y + f.Height - geomTol)
                                toAdd.Add(new Rect(f.X, p.Y + hNeeded, Math.Min(wNeeded, f.Width), f.Y + f.Height - (p.Y + hNeeded)));
                        }
                        else
                        {
                            if (p.Y + hNeeded < f.Y + f.Height - geomTol)
                                toAdd.Add(new Rect(f.X, p.Y + hNeeded, f.Width, f.Y + f.Height - (p.Y + hNeeded)));
                            if (p.X + wNeeded < f.X + f.Width - geomTol)
                                toAdd.Add(new Rect(p.X + wNeeded, f.Y, f.X + f.Width - (p.X + wNeeded), Math.Min(hNeeded, f.Height)));
                        }
                    }
                    else
                    {
                        if (p.X - kerf > f.X + geomTol) toAdd.Add(new Rect(f.X, f.Y, p.X - kerf - f.X, f.Height));
                        if (p.X + wNeeded < f.X + f.Width - geomTol) toAdd.Add(new Rect(p.X + wNeeded, f.Y, f.X + f.Width - (p.X + wNeeded), f.Height));
                        if (p.Y - kerf > f.Y + geomTol) toAdd.Add(new Rect(f.X, f.Y, f.Width, p.Y - kerf - f.Y));
                        if (p.Y + hNeeded < f.Y + f.Height - geomTol) toAdd.Add(new Rect(f.X, p.Y + hNeeded, f.Width, f.Y + f.Height - (p.Y + hNeeded)));
                    }

                    // Removing in place with i-- keeps the index on the next entry.
                    freeRects.RemoveAt(i);
                    i--;
                }
            }

            freeRects.AddRange(toAdd);
        }
        #endregion

        #region Guillotine (Table Saw) Optimization

        /// <summary>
        /// Recursive-split guillotine packing: parts are ordered for MinimizeCuts, in-house stock
        /// is filled first, then standard sheets. Free rectangles live in a local list for each
        /// sheet, not on the Sheet.
        /// </summary>
        private static PackingResult OptimizeGuillotine(List<Part> parts, double sw, double sh, double kerf, SheetEdgeTrims trim, bool allowRotation, List<Sheet> inHouseSheets = null, CutStrategyConfig config = null)
        {
            var r = new PackingResult { SheetWidth = sw, SheetHeight = sh, StrategyName = "Guillotine (Recursive)" };
            ApplyTrimMetadata(r, trim);
            var toPlace = OrderPartsAdaptive(parts, sw, sh, allowRotation, OptimizationPriority.MinimizeCuts, preferLargestFirst: true);

            // Fill in-house sheets first
            if (inHouseSheets != null && inHouseSheets.Count > 0)
            {
                foreach (var stock in inHouseSheets)
                {
                    var inHouse = new Sheet { CustomWidth = stock.CustomWidth, CustomHeight = stock.CustomHeight, IsInHouse = true, MaterialSpecies = stock.MaterialSpecies };
                    double effW = stock.CustomWidth ?? sw;
                    double effH = stock.CustomHeight ?? sh;
                    var freeRects = new List<Rect> { new Rect(trim.Left, trim.Top, trim.UsableWidth(effW), trim.UsableHeight(effH)) };
                    var partsForStock = toPlace;
                    // For species-tagged stock, a filtered copy holds the matching or
                    // blank-species parts, and PlaceGuillotine removes placed ones from both that
                    // copy and toPlace. Untagged stock uses toPlace itself.
                    if (!string.IsNullOrEmpty(inHouse.MaterialSpecies))
                    {
                        partsForStock = toPlace.Where(part => string.IsNullOrEmpty(part.MaterialSpecies) || part.MaterialSpecies.Equals(inHouse.MaterialSpecies, StringComparison.OrdinalIgnoreCase)).ToList();
                    }
                    if (partsForStock.Count > 0)
                    {
                        PlaceGuillotine(partsForStock, freeRects, inHouse, kerf, allowRotation, toPlace, config);
                        if (inHouse.PlacedParts.Count > 0) r.Sheets.Add(inHouse);
                    }
                }
            }

            while (toPlace.Count > 0)
            {
                var sheet = new Sheet();
                var freeRects = new List<Rect> { new Rect(trim.Left, trim.Top, trim.UsableWidth(sw), trim.UsableHeight(sh)) };
                int countBefore = toPlace.Count;
                PlaceGuillotine(toPlace, freeRects, sheet, kerf, allowRotation, null, config);
                // A fresh sheet that takes nothing ends the loop, with the rest marked unplaced.
                if (toPlace.Count == countBefore) { r.UnplacedParts.AddRange(toPlace); break; }
                r.Sheets.Add(sheet);
            }
            return r;
        }
        /// <summary>
        /// First-fit. Parts are scanned in list order, and each tries the free rectangles in list
        /// order with no tolerance, unrotated before rotated. After any placement the scan restarts
        /// from the first part, so the loop ends only when a full pass places nothing, which always
        /// favors earlier parts in the list.
        /// </summary>
        private static void PlaceGuillotine(List<Part> toPlace, List<Rect> freeRects, Sheet sheet, double kerf, bool allowRotation, List<Part> globalToPlace, CutStrategyConfig config = null)
        {
            bool placedInLoop;
            do
            {
                placedInLoop = false;
                for (int i = 0; i < toPlace.Count; i++)
                {
                    var p = toPlace[i];
                    bool canRot = CanRotate(p, allowRotation, config);
                    for (int j = 0; j < freeRects.Count; j++)
                    {
                        var f = freeRects[j];
                        bool rot = false;
                        bool fits = false;

                        if (p.Width <= f.Width && p.Height <= f.Height)
                        {
                            fits = true;
                            rot = false;
                        }
                        else if (canRot && p.Height <= f.Width && p.Width <= f.Height)
                        {
                            fits = true;
                            rot = true;
                        }

                        if (fits)
                        {
                            if (rot)
                            {
                                double temp = p.Width;
                                p.Width = p.Height; p.Height = temp;
                                p.Rotated = true;
                            }

                            // The part goes at the free rectangle's top-left corner, and the two
                            // leftovers are measured after one kerf to its right and one below.
                            p.X = f.X; p.Y = f.Y;
                            sheet.PlacedParts.Add(p);

                            // Guillotine Split: Remainder to the RIGHT and BOTTOM (kerf reclaimed)
                            var right = new Rect(f.X + p.Width + kerf, f.Y, f.Width - (p.Width + kerf), p.Height);
                            var bot = new Rect(f.X, f.Y + p.Height + kerf, f.Width, f.Height - (p.Height + kerf));

                            // Example: a free 48×96, a 20×30 part and kerf 0.125. leftW of 28 is
                            // not above leftH of 66, so the right piece spans the full height of
                            // 96 and is 27.875 wide, while the lower piece is only as wide as the
                            // part, 20×65.875.
                            double leftW = f.Width - p.Width;
                            double leftH = f.Height - p.Height;

                            // If the right space is wider than the bottom space, 
                            // put the horizontal leftover across the entire width.
                            // Otherwise the right leftover spans the entire height.
                            bool wideLeftover = leftW > leftH;
                            if (!wideLeftover)
                            {
                                right = new Rect(f.X + p.Width + kerf, f.Y, f.Width - (p.Width + kerf), f.Height);
                                bot = new Rect(f.X, f.Y + p.Height + kerf, p.Width, f.Height - (p.Height + kerf));
                            }

                            // outer is always the piece spanning the whole side of the rectangle,
                            // and inner is the one bounded by the part. Both are inserted at j
                            // with outer inserted last, so outer comes first in the list and later
                            // first-fit scans try it before inner. Pieces with zero or negative
                            // size, from a part filling the width or height, are dropped.
                            var inner = wideLeftover ? right : bot;
                            var outer = wideLeftover ? bot : right;

                            freeRects.RemoveAt(j);
                            if (inner.Width > 0 && inner.Height > 0) freeRects.Insert(j, inner);
                            if (outer.Width > 0 && outer.Height > 0) freeRects.Insert(j, outer);

                            toPlace.RemoveAt(i);
                            // For in-house stock the part also leaves the shared list. When both
                            // lists are the same object, this call finds nothing and changes
                            // nothing.
                            globalToPlace?.Remove(p);
                            placedInLoop = true;
                            break;
                        }
                    }
                    if (placedInLoop) break;
                }
            } while (placedInLoop && toPlace.Count > 0);
        }
        #endregion

        /// <summary>
        /// Chooses the orientation only. It sets p.Rotated but leaves Width and Height alone; the
        /// caller copies w and h onto the part. No tolerance is used, unlike MaxRects. When both
        /// orientations fit, the part's long side follows the area's long side, so in an area 48
        /// wide and 30 tall a 10×20 part comes back as 20×10 with Rotated set to true.
        /// </summary>
        private static bool TryPlace(Part p, double x, double y, double right, double bottom, bool rotate, out double w, out double h)
        {
            double nw = p.Width, nh = p.Height;
            // The right and bottom passed here are limits of the area, not its size.
            // The test is whether x + width stays at or below that limit.
            bool fitsNormal = (x + nw <= right && y + nh <= bottom);

            if (rotate)
            {
                double rw = p.Height, rh = p.Width;
                bool fitsRot = (x + rw <= right && y + rh <= bottom);

                if (fitsNormal && fitsRot)
                {
                    // Alignment: Match part aspect with available area aspect
                    bool sheetLandscape = right - x > bottom - y;
                    bool partLandscape = nw > nh;

                    if (sheetLandscape == partLandscape)
                    {
                        w = nw; h = nh; p.Rotated = false; return true;
                    }
                    else
                    {
                        w = rw; h = rh; p.Rotated = true; return true;
                    }
                }

                if (fitsRot)
                {
                    w = rw; h = rh; p.Rotated = true; return true;
                }
            }

            if (fitsNormal)
            {
                w = nw; h = nh; p.Rotated = false; return true;
            }

            w = 0; h = 0; return false;
        }

        // ═══════════════════════════════════════════════════════════════════════
        // ADAPTIVE PRE-ORDERING
        // Scores parts by orientation risk + area so the chosen strategy gets
        // a good starting order before any placement begins.
        // ═══════════════════════════════════════════════════════════════════════
        private static List<Part> OrderPartsAdaptive(
            IEnumerable<Part> parts,
            double sheetWidth,
            double sheetHeight,
            bool allowRotation,
            OptimizationPriority priority,
            bool preferLargestFirst)
        {
            // A square sheet counts as landscape. Each part gets a Ranked entry, and the chosen
            // key chain is applied with LINQ's stable sort, so parts equal on every key keep their
            // input order.
            bool sheetIsLandscape = sheetWidth >= sheetHeight;

            var ranked = new List<Ranked>();
            foreach (var p in parts)
            {
                double w = p.Width, h = p.Height;
                double longSide = Math.Max(w, h);
                double shortSide = Math.Min(w, h);
                // canFreelyRotate ignores the config grain-matching rule in CanRotate, so a part
                // locked only by MatchGrainDirection still scores as rotatable here.
                bool canFreelyRotate = allowRotation && !p.HasVisibleGrain;
                bool partIsLandscapeNatively = w >= h;

                // AspectRatio falls back to the long side when the short side is under 0.0001,
                // which avoids dividing by zero for degenerate parts.
                ranked.Add(new Ranked
                {
                    Part = p,
                    Area = w * h,
                    LongSide = longSide,
                    ShortSide = shortSide,
                    // AspectRatio: how elongated the part is (e.g. 96×6" → ratio 16).
                    // Higher = more extreme rip element. Used as a secondary sort key.
                    AspectRatio = shortSide > 0.0001 ? longSide / shortSide : longSide,
                    // OrientationRisk: 0 = safe (either can rotate or already landscape
                    // when sheet is landscape); 1 = risky (locked + portrait on landscape sheet,
                    // which means it will force-rip the sheet).
                    OrientationRisk = (canFreelyRotate || partIsLandscapeNatively == sheetIsLandscape) ? 0 : 1,
                    // RotationLocked: 1 when the part can't be turned — it must already
                    // align.
                    RotationLocked = canFreelyRotate ? 0 : 1
                });
            }

            // ── Sort key hierarchy ──────────────────────────────────────────────
            // Guillotine-style cutting (rip-first OR cross-cut-first) produces
            // continuous full-width/full-height lanes across a sheet.
            // The parts that destroy that lane geometry are oriented OPPOSING the
            // sheet's natural cut path.
            //
            // HORIZONTAL SHEET (sheetIsLandscape = true, bed is wide):
            //   Landscape part (w ≥ h) = safe, slices along bed width naturally.
            //   Portrait part (w < h) = risky, forces a rotation that tears the lane.
            //
            // VERTICAL SHEET (sheetIsLandscape = false, bed is tall):
            //   Portrait part (w < h) = safe, slices down the bed height naturally.
            //   Landscape part (w ≥ h) = risky, tears the vertical cut lane.
            //
            // OrientationRisk already encodes this correctly for both sheet types:
            //   OrientationRisk = 0 if canRotate OR partLandscape == sheetLandscape (SAFE)
            //   OrientationRisk = 1 if cannot rotate AND opposing orientation (RISKY)

            IOrderedEnumerable<Ranked> ordered;
            // Largest-first always sorts by descending area and then long side, so the priority
            // only adds late tie-breakers; MinimizeCuts and the default use the same tail.
            // Example: two parts of area 480 with long sides 40 and 24 put the 40-long part first
            // before any priority key is looked at.
            if (preferLargestFirst)
            {
                ordered = ranked
                    .OrderByDescending(x => x.Area)
                    .ThenByDescending(x => x.LongSide);

                switch (priority)
                {
                    case OptimizationPriority.MinimizeCuts:
                        ordered = ordered
                            .ThenByDescending(x => x.OrientationRisk)
                            .ThenByDescending(x => x.AspectRatio)
                            .ThenByDescending(x => x.ShortSide);
                        break;
                    case OptimizationPriority.FastestToExecute:
                        ordered = ordered
                            .ThenByDescending(x => x.OrientationRisk)
                            .ThenByDescending(x => x.RotationLocked);
                        break;
                    default:
                        ordered = ordered
                            .ThenByDescending(x => x.OrientationRisk)
                            .ThenByDescending(x => x.AspectRatio)
                            .ThenByDescending(x => x.ShortSide);
                        break;
                }
            }
            else
            {
                // Without largest-first, the priority chooses the leading key: longest side for
                // MinimizeCuts, orientation risk then rotation lock for FastestToExecute, and area
                // for Balanced and MinimizeWaste. The last two differ only in whether LongSide or
                // AspectRatio comes next.
                switch (priority)
                {
                    case OptimizationPriority.MinimizeCuts:
                        ordered = ranked
                            .OrderByDescending(x => x.LongSide)
                            .ThenByDescending(x => x.OrientationRisk)
                            .ThenByDescending(x => x.Area)
                            .ThenByDescending(x => x.AspectRatio)
                            .ThenByDescending(x => x.ShortSide);
                        break;
                    case OptimizationPriority.FastestToExecute:
                        ordered = ranked
                            .OrderByDescending(x => x.OrientationRisk)
                            .ThenByDescending(x => x.RotationLocked)
                            .ThenByDescending(x => x.Area)
                            .ThenByDescending(x => x.LongSide);
                        break;
                    case OptimizationPriority.Balanced:
                        ordered = ranked
                            .OrderByDescending(x => x.Area)
                            .ThenByDescending(x => x.OrientationRisk)
                            .ThenByDescending(x => x.LongSide)
                            .ThenByDescending(x => x.AspectRatio)
                            .ThenByDescending(x => x.ShortSide);
                        break;
                    case OptimizationPriority.MinimizeWaste:
                    default:
                        ordered = ranked
                            .OrderByDescending(x => x.Area)
                            .ThenByDescending(x => x.OrientationRisk)
                            .ThenByDescending(x => x.AspectRatio)
                            .ThenByDescending(x => x.LongSide)
                            .ThenByDescending(x => x.ShortSide);
                        break;
                }
            }

            // Returns a new list that holds the same Part objects.
            return ordered.Select(x => x.Part).ToList();
        }

        /// <summary>
        /// Sort record that pairs a part with keys computed once per part, so the LINQ key
        /// selectors only read fields.
        /// </summary>
        private sealed class Ranked
        {
            public Part Part;
            public double Area;
            public double LongSide;
            public double ShortSide;
            public double AspectRatio;
            public int OrientationRisk;
            public int RotationLocked;
        }

        // ═══════════════════════════════════════════════════════════════════════
        // THEORETICAL MINIMUM SHEET CALCULATOR
        // Uses ideal material area to compute the floor of the sheet count,
        // based on the usable (trimmed) sheet area.
        // ═══════════════════════════════════════════════════════════════════════
        private static int GetTheoreticalMinimumSheetCount(List<Part> parts, double sheetWidth, double sheetHeight, 
            SheetEdgeTrims trim, List<Sheet> inHouseSheets)
        {
            // Returns 0 for no parts and -1 (no bound) when in-house stock is present or the trims
            // leave no usable area. Otherwise it returns the ceiling of total part area over one
            // sheet's usable area; parts totalling 10000 on a usable area of 4465 give 2.24, which
            // rounds up to 3.
            if (parts == null || parts.Count == 0) return 0;
            if (inHouseSheets != null && inHouseSheets.Count > 0) return -1; // Mixed stock

            double usableWidth = trim.UsableWidth(sheetWidth);
            double usableHeight = trim.UsableHeight(sheetHeight);
            double usableArea = usableWidth * usableHeight;
            
            if (usableArea <= 0) return -1; // Trims larger than sheet — skip optimizations

            // Part areas are used as given; kerf and rotation do not change the bound.
            double totalMaterialArea = parts.Sum(p => p.Width * p.Height);
            return (int)Math.Ceiling(totalMaterialArea / usableArea);
        }

        private static bool IsAtTheoreticalBest(PackingResult result, int theoreticalMinSheets)
        {
            // A bound of -1 always gives false, and so does any unplaced part. Otherwise the
            // result qualifies when its sheet count is at or below the bound, so with a bound of
            // 3, placing everything on 3 sheets stops the search.
            if (result == null || theoreticalMinSheets < 0) return false;
            
            // Fully placed?
            if ((result.UnplacedParts?.Count ?? 0) > 0)
                return false;

            // Sheet count exactly matches math?
            return result.Sheets.Count <= theoreticalMinSheets;
        }

        /// <summary>
        /// Counts sheets that have at least one clear full-length vertical cut and one clear
        /// full-length horizontal cut strictly inside the trimmed area. Each sheet uses its own
        /// CustomWidth and CustomHeight when they are set, with the same trims for every sheet. A
        /// sheet with no placed parts has no cut line and is not counted.
        /// </summary>
        private static int CountSheetsWithFullRipAndCrosscut(PackingResult result, double defaultSheetWidth, double defaultSheetHeight, SheetEdgeTrims trim, double kerf)
        {
            if (result == null || result.Sheets == null || result.Sheets.Count == 0)
                return 0;

            int clearCount = 0;
            foreach (var sheet in result.Sheets)
            {
                double sw = sheet.CustomWidth ?? defaultSheetWidth;
                double sh = sheet.CustomHeight ?? defaultSheetHeight;
                double usableLeft = trim.Left;
                double usableRight = sw - trim.Right;
                double usableTop = trim.Top;
                double usableBottom = sh - trim.Bottom;

                bool hasFullRip = HasClearFullCutLine(sheet.PlacedParts, usableLeft, usableRight, kerf, vertical: true);
                bool hasFullCrosscut = HasClearFullCutLine(sheet.PlacedParts, usableTop, usableBottom, kerf, vertical: false);
                if (hasFullRip && hasFullCrosscut)
                    clearCount++;
            }

            return clearCount;
        }

        /// <summary>
        /// Returns the fraction of sheets that pass, from 0 to 1; 2 of 3 sheets give about 0.667,
        /// and a null or empty result gives 0.
        /// </summary>
        private static double GetClearCutCoverage(PackingResult result, double defaultSheetWidth, double defaultSheetHeight, SheetEdgeTrims trim, double kerf)
        {
            if (result == null || result.Sheets == null || result.Sheets.Count == 0)
                return 0;

            int clearSheets = CountSheetsWithFullRipAndCrosscut(result, defaultSheetWidth, defaultSheetHeight, trim, kerf);
            return (double)clearSheets / result.Sheets.Count;
        }

        /// <summary>
        /// True when every sheet has both a full rip lane and a full crosscut lane.
        /// </summary>
        public static bool HasRequiredClearCutsOnAllSheets(PackingResult result, double defaultSheetWidth, double defaultSheetHeight, SheetEdgeTrims trim, double kerf)
        {
            // A null result fails, but an empty sheet list passes. Otherwise every sheet must pass
            // the test in CountSheetsWithFullRipAndCrosscut.
            if (result == null)
                return false;
            if (result.Sheets == null || result.Sheets.Count == 0)
                return true;

            return CountSheetsWithFullRipAndCrosscut(result, defaultSheetWidth, defaultSheetHeight, trim, kerf) == result.Sheets.Count;
        }

        /// <summary>
        /// Checks vertical lanes only. A null result or an empty sheet list returns true, while a
        /// sheet with no parts returns false because GetFullRipLanePositions finds nothing on it.
        /// That method reads only widths and trims, so the height argument has no effect.
        /// </summary>
        public static bool HasFullRipLaneOnAllSheets(PackingResult result, double defaultSheetWidth, double defaultSheetHeight, SheetEdgeTrims trim, double kerf)
        {
            if (result?.Sheets == null || result.Sheets.Count == 0)
                return true;

            foreach (var sheet in result.Sheets)
            {
                double sw = sheet.CustomWidth ?? defaultSheetWidth;
                var lanes = GetFullRipLanePositions(sheet.PlacedParts, sw, defaultSheetHeight, trim, kerf);
                if (lanes.Count == 0)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// True when every sheet passes the guillotine rip-first shop rule: rips span
        /// only their local horizontal lane, can be finished cleanly, and do not
        /// block parts that must be cut horizontally afterward.
        /// </summary>
        public static bool IsRipFirstShopCuttableOnAllSheets(
            PackingResult result,
            double defaultSheetWidth,
            double defaultSheetHeight,
            SheetEdgeTrims trim,
            double kerf)
        {
            // Stops at the first failing sheet, and null or empty results pass. Each sheet is
            // tested at its own size when CustomWidth or CustomHeight is set.
            if (result?.Sheets == null || result.Sheets.Count == 0)
                return true;

            foreach (var sheet in result.Sheets)
            {
                double sw = sheet.CustomWidth ?? defaultSheetWidth;
                double sh = sheet.CustomHeight ?? defaultSheetHeight;
                if (!IsRipFirstShopCuttableSheet(sheet.PlacedParts, sw, sh, trim, kerf))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Vertical-strip layout: every X column is a top-to-bottom strip, strips are
        /// ordered left-to-right, and there are no horizontal-only rip lanes that
        /// force cutting multiple depth rows in one shot.
        /// </summary>
        public static bool IsVerticalStripRipLayoutOnAllSheets(
            PackingResult result,
            double defaultSheetWidth,
            double defaultSheetHeight,
            SheetEdgeTrims trim,
            double kerf)
        {
            // Same per-sheet loop as IsRipFirstShopCuttableOnAllSheets, but with the stricter
            // strip test.
            if (result?.Sheets == null || result.Sheets.Count == 0)
                return true;

            foreach (var sheet in result.Sheets)
            {
                double sw = sheet.CustomWidth ?? defaultSheetWidth;
                double sh = sheet.CustomHeight ?? defaultSheetHeight;
                if (!IsVerticalStripRipLayoutSheet(sheet.PlacedParts, sw, sh, trim, kerf))
                    return false;
            }

            return true;
        }

        public static bool IsVerticalStripRipLayoutSheet(
            IReadOnlyList<Part> placedParts,
            double sheetWidth,
            double sheetHeight,
            SheetEdgeTrims trim,
            double kerf)
        {
            // A strip layout must first pass the rip-first test. Then parts are grouped into
            // columns by X rounded to the nearest 1/16. Each part must sit within 0.001 of its
            // column's rounded X, parts in a column must not overlap vertically, and no two
            // columns may overlap horizontally. Example: X = 12.03 rounds to 12.0 but is 0.03
            // away, so the sheet fails.
            if (!IsRipFirstShopCuttableSheet(placedParts, sheetWidth, sheetHeight, trim, kerf))
                return false;
            if (placedParts == null || placedParts.Count == 0)
                return true;

            const double eps = 0.001;
            var columns = placedParts
                .GroupBy(p => System.Math.Round(p.X / 0.0625) * 0.0625)
                .OrderBy(g => g.Key)
                .ToList();

            foreach (var col in columns)
            {
                double colX = col.Key;
                foreach (var p in col)
                {
                    if (Math.Abs(p.X - colX) > eps)
                        return false;
                }

                var orderedY = col.OrderBy(p => p.Y).ToList();
                for (int i = 0; i < orderedY.Count - 1; i++)
                {
                    // Sorted by Y, each part must end no more than 0.001 past the next part's top.
                    if (orderedY[i].Y + orderedY[i].Height > orderedY[i + 1].Y + eps)
                        return false;
                }
            }

            // Every part in one column is compared with every part in each later column. Any X
            // overlap beyond 0.001 fails, so a wide part cannot reach into the next column.
            for (int i = 0; i < columns.Count; i++)
            {
                for (int j = i + 1; j < columns.Count; j++)
                {
                    foreach (var a in columns[i])
                    {
                        foreach (var b in columns[j])
                        {
                            if (RangesOverlap(a.X, a.X + a.Width, b.X, b.X + b.Width, eps))
                                return false;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Rip-first / vertical-strip shop bed cutting: each rip can split only its own
        /// depth band (neighboring shorter parts do not need to be cut together), and
        /// crosscuts only span the part they serve.
        /// </summary>
        public static bool IsRipFirstShopCuttableSheet(
            IReadOnlyList<Part> placedParts,
            double sheetWidth,
            double sheetHeight,
            SheetEdgeTrims trim,
            double kerf)
        {
            // Checks every pair of parts that share a vertical range but sit side by side. Over
            // their whole shared span, a kerf-wide vertical rip must miss every part on the sheet,
            // either at the left part's right edge or one kerf before the right part's left edge.
            // Pairs that overlap in X, or share no more than 0.001 of height, are skipped; each
            // pair scans all parts, so the cost grows with the cube of the part count.
            if (placedParts == null || placedParts.Count == 0)
                return true;

            const double eps = 0.001;

            for (int i = 0; i < placedParts.Count; i++)
            {
                for (int j = i + 1; j < placedParts.Count; j++)
                {
                    var a = placedParts[i];
                    var b = placedParts[j];

                    bool overlapY = RangesOverlap(a.Y, a.Y + a.Height, b.Y, b.Y + b.Height, eps);
                    if (!overlapY)
                        continue;

                    if (RangesOverlap(a.X, a.X + a.Width, b.X, b.X + b.Width, eps))
                        continue;

                    var leftPart = a.X + a.Width <= b.X + eps ? a : b;
                    var rightPart = ReferenceEquals(leftPart, a) ? b : a;
                    if (leftPart.X + leftPart.Width > rightPart.X + eps)
                        continue;

                    double ripStart = Math.Max(a.Y, b.Y);
                    double ripEnd = Math.Min(a.Y + a.Height, b.Y + b.Height);
                    if (ripEnd - ripStart <= eps)
                        continue;

                    // Example: the left part ends at 20, the right part starts at 20.125, and kerf
                    // is 0.125. Both candidate rips are then at x = 20, so a single span check
                    // effectively decides.
                    double ripBetween = leftPart.X + leftPart.Width;
                    double ripLeftEdge = rightPart.X - kerf;

                    // Rip can follow the left part's right edge or the right part's left edge.
                    bool ripFromLeftPart = IsClearVerticalRipInSpan(
                        placedParts, ripBetween, ripStart, ripEnd, kerf);
                    bool ripFromRightPart = IsClearVerticalRipInSpan(
                        placedParts, ripLeftEdge, ripStart, ripEnd, kerf);

                    if (!ripFromLeftPart && !ripFromRightPart)
                        return false;
                }
            }

            return true;
        }

        /// <summary>A vertical rip at canvas X must run its entire lane height with no part touching the line.</summary>
        public static bool IsClearVerticalRipInSpan(
            IReadOnlyList<Part> placedParts,
            double ripX,
            double spanTop,
            double spanBottom,
            double kerf)
        {
            // A span no taller than Tolerances.ClearCut counts as not clear. The rip takes up ripX
            // to ripX + kerf, and a part blocks it only if it overlaps both the span vertically
            // and that band horizontally, each by more than 0.001. Example: with kerf 0.125, a
            // part starting at x = 20.125 does not block a rip at 20.
            if (spanBottom - spanTop <= Tolerances.ClearCut)
                return false;

            const double eps = 0.001;
            foreach (var p in placedParts)
            {
                if (p.Y + p.Height <= spanTop + eps || p.Y >= spanBottom - eps)
                    continue;
                if (p.X + p.Width <= ripX + eps || p.X >= ripX + kerf - eps)
                    continue;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Ideal real-world table saw cuts: rip strips use only the horizontal band
        /// where that strip actually has parts; parts above/below stay connected.
        /// This intentionally draws shorter vertical cuts instead of forcing a full
        /// sheet-height rip when the adjacent strip does not need it.
        /// </summary>
        public static IReadOnlyList<SheetCutGuideSegment> GetBandScopedRipGuideSegments(
            IReadOnlyList<Part> placedParts,
            double sheetWidth,
            double sheetHeight,
            SheetEdgeTrims trim,
            double kerf)
        {
            // Returns vertical segments where a rip at a part edge is clear inside one crosscut
            // band but not over the whole usable height; rips that are clear over the full height
            // are skipped. Bands come from GetCrosscutHorizontalBands, so no segment crosses a
            // full-width crosscut.
            if (placedParts == null || placedParts.Count == 0)
                return Array.Empty<SheetCutGuideSegment>();

            double xMin = trim.Left;
            double xMax = sheetWidth - trim.Right;
            double yTrimMin = trim.Top;
            double yTrimMax = sheetHeight - trim.Bottom;

            var segments = new List<SheetCutGuideSegment>();
            var seen = new HashSet<(long, long, long, long)>();

            var ripXs = GetCandidateVerticalRipPositions(placedParts, xMin, xMax);
            var bands = GetCrosscutHorizontalBands(placedParts, sheetWidth, sheetHeight, trim, kerf);

            foreach (var (bandTop, bandBottom) in bands)
            {
                foreach (double ripX in ripXs)
                {
                    if (!IsClearVerticalRipInSpan(placedParts, ripX, bandTop, bandBottom, kerf))
                        continue;

                    // Skip rips that are already clear over the full usable height.
                    if (IsClearVerticalRipInSpan(placedParts, ripX, yTrimMin, yTrimMax, kerf))
                        continue;

                    // Duplicates are detected by rounding coordinates to 1/1024; 20.0004 and 20.0
                    // both map to the key 20480.
                    var key = ((long)Math.Round(ripX * 1024), (long)Math.Round(bandTop * 1024),
                        (long)Math.Round(ripX * 1024), (long)Math.Round(bandBottom * 1024));
                    if (!seen.Add(key))
                        continue;

                    segments.Add(new SheetCutGuideSegment(ripX, bandTop, ripX, bandBottom));
                }
            }

            return segments;
        }

        /// <summary>
        /// Returns the sorted, distinct left and right part edges that lie more than
        /// Tolerances.ClearCut inside the given range.
        /// </summary>
        private static List<double> GetCandidateVerticalRipPositions(IReadOnlyList<Part> placedParts, double minX, double maxX)
        {
            var positions = new SortedSet<double>();
            foreach (var p in placedParts)
            {
                positions.Add(p.X);
                positions.Add(p.X + p.Width);
            }

            return positions.Where(x => x > minX + Tolerances.ClearCut && x < maxX - Tolerances.ClearCut).ToList();
        }

        /// <summary>
        /// Overlap test with the ranges shrunk by epsilon, so ranges that touch or overlap by at
        /// most epsilon count as separate. With epsilon 0.001, [0, 10] does not overlap [10, 20] or
        /// [9.9995, 20], but does overlap [9.99, 20].
        /// </summary>
        private static bool RangesOverlap(double aStart, double aEnd, double bStart, double bEnd, double epsilon)
        {
            return aStart < bEnd - epsilon && bStart < aEnd - epsilon;
        }

        /// <summary>
        /// Rip positions between adjacent vertical strips (parts grouped by X column).
        /// For each strip except the last, the rightmost part edge is returned when it lies
        /// inside the usable width and a full-height rip there is clear of all parts.
        /// </summary>
        public static IReadOnlyList<double> GetVerticalStripRipGuidePositions(IReadOnlyList<Part> placedParts, double sheetWidth, SheetEdgeTrims trim, double kerf)
        {
            // Columns are found by X rounded to 1/16, as in IsVerticalStripRipLayoutSheet.
            // IsClearFullCutAt compares only X for vertical cuts, so each rip is checked against
            // every part whatever its height. The positions are sorted and de-duplicated.
            if (placedParts == null || placedParts.Count == 0)
                return Array.Empty<double>();

            double left = trim.Left;
            double right = sheetWidth - trim.Right;

            var cols = placedParts
                .GroupBy(p => Math.Round(p.X / 0.0625) * 0.0625)
                .OrderBy(g => g.Key)
                .ToList();

            var positions = new SortedSet<double>();
            for (int k = 0; k < cols.Count - 1; k++)
            {
                // The rip sits at the column's rightmost part edge; a column at 0.5 holding parts
                // 20 and 18 wide gives a rip at 20.5.
                double ripX = cols[k].Max(p => p.X + p.Width);
                if (ripX <= left + Tolerances.ClearCut || ripX >= right - Tolerances.ClearCut)
                    continue;

                // Only keep rips that clear every part across the full usable height.
                if (!IsClearFullCutAt(placedParts, ripX, left, right, kerf, vertical: true))
                    continue;

                positions.Add(ripX);
            }

            return positions.ToList();
        }

        /// <summary>
        /// Interior crosscut lines within each vertical strip between two parts.
        /// Each segment only spans the strip, so it never implies cutting through
        /// adjacent strips that still need bridge cuts.
        /// </summary>
        public static IReadOnlyList<SheetCutGuideSegment> GetStripInteriorCrosscutGuideSegments(
            IReadOnlyList<Part> placedParts,
            double sheetWidth,
            double sheetHeight,
            SheetEdgeTrims trim,
            double kerf)
        {
            // For each crosscut band and rip zone, parts are assigned by their centre point.
            // Within a zone they are regrouped into columns by X rounded to 1/16, and between
            // parts that follow each other in Y a horizontal cut is proposed at the upper part's
            // bottom edge. Each segment spans only its column's X range and is kept when no part
            // of the zone in that range overlaps cutY to cutY + kerf.
            if (placedParts == null || placedParts.Count == 0)
                return Array.Empty<SheetCutGuideSegment>();

            var segments = new List<SheetCutGuideSegment>();
            var seen = new HashSet<(long, long, long, long)>();

            foreach (var band in GetCrosscutHorizontalBands(placedParts, sheetWidth, sheetHeight, trim, kerf))
            {
                foreach (var zone in GetLongitudinalRipStripZones(placedParts, sheetWidth, trim, kerf))
                {
                    var partsInZone = placedParts
                        .Where(p => PartInHorizontalBand(p, band, Tolerances.ClearCut))
                        .Where(p =>
                        {
                            double cx = p.X + p.Width / 2.0;
                            return cx >= zone.Left - Tolerances.ClearCut && cx <= zone.Right + Tolerances.ClearCut;
                        })
                        .ToList();

                    // A zone with fewer than two parts has nothing between parts to cut. The zones
                    // do not depend on the band, even though they are recomputed for each band.
                    if (partsInZone.Count < 2)
                        continue;

                    // One segment per vertical strip only — never span adjacent board columns.
                    foreach (var strip in partsInZone
                                 .GroupBy(p => Math.Round(p.X / 0.0625) * 0.0625)
                                 .OrderBy(g => g.Key))
                    {
                        var stripParts = strip.OrderBy(p => p.Y).ToList();
                        if (stripParts.Count < 2)
                            continue;

                        double xLeft = stripParts.Min(p => p.X);
                        double xRight = stripParts.Max(p => p.X + p.Width);
                        if (xRight - xLeft <= Tolerances.ClearCut)
                            continue;

                        for (int i = 0; i < stripParts.Count - 1; i++)
                        {
                            double cutY = stripParts[i].Y + stripParts[i].Height;
                            // Example: a part ending at y = 15 and the next starting at 15.125,
                            // with kerf 0.125, give a clear cut at 15.
                            if (!IsClearHorizontalCutInStrip(partsInZone, cutY, xLeft, xRight, kerf))
                                continue;

                            var key = ((long)Math.Round(xLeft * 1024), (long)Math.Round(cutY * 1024),
                                (long)Math.Round(xRight * 1024), (long)Math.Round(cutY * 1024));
                            if (!seen.Add(key))
                                continue;

                            segments.Add(new SheetCutGuideSegment(xLeft, cutY, xRight, cutY));
                        }
                    }
                }
            }

            return segments;
        }

        /// <summary>Horizontal depth bands split by all full-height crosscut lanes.</summary>
        public static IReadOnlyList<(double Top, double Bottom)> GetCrosscutHorizontalBands(
            IReadOnlyList<Part> placedParts,
            double sheetWidth,
            double sheetHeight,
            SheetEdgeTrims trim,
            double kerf)
        {
            // Splits the trimmed height at each clear full-width crosscut and removes one kerf
            // after each cut. Example: a trimmed span from 0.5 to 47.5, one cut at 20 and kerf
            // 0.125 give bands (0.5, 20) and (20.125, 47.5). With no cuts, or when every band
            // would be too thin, the whole span comes back as one band; a trimmed height no larger
            // than ClearCut gives none.
            double minY = trim.Top;
            double maxY = sheetHeight - trim.Bottom;
            if (maxY <= minY + Tolerances.ClearCut)
                return Array.Empty<(double, double)>();

            var cutYs = GetFullCrosscutLanePositions(placedParts, sheetWidth, sheetHeight, trim, kerf)
                .Where(y => y > minY + Tolerances.ClearCut && y < maxY - Tolerances.ClearCut)
                .Distinct()
                .OrderBy(y => y)
                .ToList();

            var bands = new List<(double Top, double Bottom)>();
            double bandTop = minY;
            foreach (double cut in cutYs)
            {
                if (cut > bandTop + Tolerances.ClearCut)
                    bands.Add((bandTop, cut));
                bandTop = cut + kerf;
            }

            if (maxY > bandTop + Tolerances.ClearCut)
                bands.Add((bandTop, maxY));

            if (bands.Count == 0)
                bands.Add((minY, maxY));

            return bands;
        }

        /// <summary>
        /// A part belongs to a band when its vertical centre lies in the band, with epsilon slack
        /// at both ends.
        /// </summary>
        private static bool PartInHorizontalBand(Part part, (double Top, double Bottom) band, double epsilon)
        {
            double cy = part.Y + part.Height / 2.0;
            return cy >= band.Top - epsilon && cy <= band.Bottom + epsilon;
        }

        /// <summary>
        /// Only parts overlapping the strip horizontally by more than ClearCut count. Such a part
        /// blocks the cut when it extends below cutY + ClearCut and starts above cutY + kerf −
        /// ClearCut.
        /// </summary>
        private static bool IsClearHorizontalCutInStrip(
            IReadOnlyList<Part> partsInZone,
            double cutY,
            double stripLeft,
            double stripRight,
            double kerf)
        {
            foreach (var p in partsInZone)
            {
                if (p.X + p.Width <= stripLeft + Tolerances.ClearCut || p.X >= stripRight - Tolerances.ClearCut)
                    continue;
                if (p.Y + p.Height <= cutY + Tolerances.ClearCut)
                    continue;
                if (p.Y >= cutY + kerf - Tolerances.ClearCut)
                    continue;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Splits the trimmed width into zones at the union of full rip lanes and strip rip
        /// positions, removing one kerf after each rip. Unlike GetCrosscutHorizontalBands, it
        /// returns no zones instead of the whole width when every zone is too thin. It passes 0 as
        /// the sheet height because rip lanes read X only.
        /// </summary>
        public static IReadOnlyList<(double Left, double Right)> GetLongitudinalRipStripZones(IReadOnlyList<Part> placedParts, double sheetWidth, SheetEdgeTrims trim, double kerf)
        {
            double minX = trim.Left;
            double maxX = sheetWidth - trim.Right;
            if (maxX <= minX + Tolerances.ClearCut)
                return Array.Empty<(double, double)>();

            var ripXs = GetFullRipLanePositions(placedParts, sheetWidth, 0, trim, kerf)
                .Concat(GetVerticalStripRipGuidePositions(placedParts, sheetWidth, trim, kerf))
                .Where(p => p > minX + Tolerances.ClearCut && p < maxX - Tolerances.ClearCut)
                .Distinct()
                .OrderBy(p => p)
                .ToList();

            var zones = new List<(double Left, double Right)>();
            double prev = minX;
            foreach (double ripX in ripXs)
            {
                if (ripX > prev + Tolerances.ClearCut)
                    zones.Add((prev, ripX));
                prev = ripX + kerf;
            }
            if (maxX > prev + Tolerances.ClearCut)
                zones.Add((prev, maxX));
            return zones;
        }

        /// <summary>Vertical X positions where a full-height rip completes a lane.</summary>
        public static IReadOnlyList<double> GetFullRipLanePositions(IReadOnlyList<Part> placedParts, double sheetWidth, double sheetHeight, SheetEdgeTrims trim, double kerf)
        {
            // Empty placements give no lanes; sheetHeight is never read.
            if (placedParts == null || placedParts.Count == 0)
                return Array.Empty<double>();

            double minX = trim.Left;
            double maxX = sheetWidth - trim.Right;
            return CollectClearFullCutPositions(placedParts, minX, maxX, kerf, vertical: true);
        }

        /// <summary>Horizontal Y positions where a full-width crosscut completes a lane.</summary>
        public static IReadOnlyList<double> GetFullCrosscutLanePositions(IReadOnlyList<Part> placedParts, double sheetWidth, double sheetHeight, SheetEdgeTrims trim, double kerf)
        {
            // Horizontal counterpart of GetFullRipLanePositions; sheetWidth is never read.
            if (placedParts == null || placedParts.Count == 0)
                return Array.Empty<double>();

            double minY = trim.Top;
            double maxY = sheetHeight - trim.Bottom;
            return CollectClearFullCutPositions(placedParts, minY, maxY, kerf, vertical: false);
        }

        /// <summary>
        /// The candidates are the distinct edges of all parts along the chosen axis, each at least
        /// 0.001 inside the range, and a candidate is kept if IsClearFullCutAt passes. When kerf
        /// exceeds 0.001, any value where a part starts is rejected, because the kerf band would
        /// fall inside that part. So the positions kept are part end edges followed by a gap at
        /// least a kerf wide.
        /// </summary>
        private static List<double> CollectClearFullCutPositions(
            IReadOnlyList<Part> placedParts,
            double minAxis,
            double maxAxis,
            double kerf,
            bool vertical)
        {
            const double eps = 0.001;
            var uniqueAxis = new SortedSet<double>();
            foreach (var p in placedParts)
            {
                if (vertical)
                {
                    uniqueAxis.Add(p.X);
                    uniqueAxis.Add(p.X + p.Width);
                }
                else
                {
                    uniqueAxis.Add(p.Y);
                    uniqueAxis.Add(p.Y + p.Height);
                }
            }

            var result = new List<double>();
            foreach (var cut in uniqueAxis)
            {
                if (cut <= minAxis + eps || cut >= maxAxis - eps)
                    continue;
                if (IsClearFullCutAt(placedParts, cut, minAxis, maxAxis, kerf, vertical))
                    result.Add(cut);
            }

            return result;
        }

        /// <summary>
        /// Needs at least one clear position more than ClearCut away from both ends of the range;
        /// no parts gives false.
        /// </summary>
        private static bool HasClearFullCutLine(List<Part> placedParts, double minAxis, double maxAxis, double kerf, bool vertical)
        {
            if (placedParts == null || placedParts.Count == 0)
                return false;
            foreach (var cut in CollectClearFullCutPositions(placedParts, minAxis, maxAxis, kerf, vertical))
            {
                if (cut > minAxis + Tolerances.ClearCut && cut < maxAxis - Tolerances.ClearCut)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Every part must end by cut + 0.001, or start at or after cut + kerf − 0.001, along the
        /// axis. The other axis is ignored, so this describes a cut across the whole sheet.
        /// Example: with parts spanning 0–20 and 20.125–40 and kerf 0.125, a cut at 20 is clear.
        /// </summary>
        private static bool IsClearFullCutAt(IReadOnlyList<Part> placedParts, double cut, double minAxis, double maxAxis, double kerf, bool vertical)
        {
            const double eps = 0.001;
            if (cut <= minAxis + eps || cut >= maxAxis - eps)
                return false;

            return placedParts.All(p =>
                vertical
                    ? p.X + p.Width <= cut + eps || p.X >= cut + kerf - eps
                    : p.Y + p.Height <= cut + eps || p.Y >= cut + kerf - eps);
        }

        /// <summary>
        /// Config-aware counterpart of the public fallback. Three strategies (MaxRects with
        /// optional guillotine splits, a config-ordered shelf, and recursive guillotine) run on
        /// cloned parts and are ranked in the same tier order. config is read without a null check,
        /// so it must be non-null; OptimizeWithConfig, which calls this, has already read
        /// config.Strategy.
        /// </summary>
        private static PackingResult OptimizeMultiStrategyInternal(
            List<Part> parts,
            double sheetWidth,
            double sheetHeight,
            double kerf,
            SheetEdgeTrims trim,
            bool manualSaw,
            bool allowRotation,
            CutStrategyConfig config,
            List<Sheet> inHouseSheets)
        {
            var strategies = new List<Func<List<Part>, PackingResult>>
            {
                // 1. Smart: Max Rect
                (p) => {
                    // Guillotine splits are forced when the config requires a full rip and
                    // crosscut on each sheet or forbids non-guillotine gaps.
                    bool requireGuillotine = config.RequireFullRipAndCrosscutPerSheet || config.DisableNonGuillotineGaps;
                    var res = OptimizeMaxRects(p, sheetWidth, sheetHeight, kerf, trim, allowRotation, inHouseSheets, config, requireGuillotine);
                    res.StrategyName = requireGuillotine ? "Smart: MaxRects (Guillotine)" : "Smart: MaxRects";
                    return res;
                },

                // 2. Smart: Shelf
                (p) => {
                    // The shelf strategy orders parts by the config's priority and largest-first
                    // flag and passes config through, so its MinimizeGaps, grain rule and gap
                    // restriction all apply.
                    var res = OptimizeShelf(OrderPartsAdaptive(p, sheetWidth, sheetHeight, allowRotation, config.Priority, config.LargestPartsFirst),
                        sheetWidth, sheetHeight, kerf, trim, allowRotation, inHouseSheets, config.MinimizeGaps, config);
                    res.StrategyName = "Smart: Rip-First"; return res;
                },

                // 3. Smart: Guillotine (All-Rounder)
                (p) => {
                    var res = OptimizeGuillotine(p, sheetWidth, sheetHeight, kerf, trim, allowRotation, inHouseSheets, config);
                    res.StrategyName = "Smart: Guillotine"; return res;
                }
            };

            int theoreticalMinSheets = GetTheoreticalMinimumSheetCount(parts, sheetWidth, sheetHeight, trim, inHouseSheets);

            // OptimizeWithConfig passes manualSaw as false, so on that path both flags come from
            // the config.
            bool prioritizeSafeCuts = manualSaw || config.PrioritizeSafeCuts;
            bool requireFullSheetCuts = manualSaw || config.RequireFullRipAndCrosscutPerSheet;

            PackingResult best = null;

            foreach (var strategy in strategies)
            {
                var partsCopy = parts.Select(p => p.Clone()).ToList();
                var r = strategy(partsCopy);
                r.RunTime = DateTime.Now;

                r.Sheets.RemoveAll(s => s.PlacedParts.Count == 0);

                double totalArea = r.Sheets.Sum(s => s.UsedArea);
                int unplaced = r.UnplacedParts?.Count ?? 0;
                // bestArea is recomputed from best on every pass instead of being stored.
                double bestArea = best == null ? -1 : best.Sheets.Sum(s => s.UsedArea);
                int bestUnplaced = best == null ? int.MaxValue : (best.UnplacedParts?.Count ?? 0);

                bool rFullyClearSheets = !requireFullSheetCuts ||
                    HasRequiredClearCutsOnAllSheets(r, sheetWidth, sheetHeight, trim, kerf);
                bool bestFullyClearSheets = best != null &&
                    (!requireFullSheetCuts || HasRequiredClearCutsOnAllSheets(best, sheetWidth, sheetHeight, trim, kerf));

                bool isBetter = false;
                // Same tiers as the public fallback: clear-cut compliance, then area, then
                // unplaced count, then coverage, yield and sheet count.
                if (best == null)
                {
                    isBetter = true;
                }
                else if (rFullyClearSheets && !bestFullyClearSheets)
                {
                    isBetter = true;
                }
                else if (!rFullyClearSheets && bestFullyClearSheets)
                {
                    isBetter = false;
                }
                else if (totalArea > bestArea + geomTol)
                {
                    isBetter = true;
                }
                else if (Math.Abs(totalArea - bestArea) < geomTol && unplaced < bestUnplaced)
                {
                    isBetter = true;
                }
                else if (Math.Abs(totalArea - bestArea) < geomTol && unplaced == bestUnplaced)
                {
                    if (prioritizeSafeCuts)
                    {
                        double candidateCoverage = GetClearCutCoverage(r, sheetWidth, sheetHeight, trim, kerf);
                        double bestCoverage = GetClearCutCoverage(best, sheetWidth, sheetHeight, trim, kerf);
                        if (candidateCoverage > bestCoverage + Tolerances.Score)
                            isBetter = true;
                        else if (Math.Abs(candidateCoverage - bestCoverage) < Tolerances.Score)
                        {
                            if (r.Yield > best.Yield + Tolerances.Score)
                                isBetter = true;
                            else if (Math.Abs(r.Yield - best.Yield) < Tolerances.Score && r.Sheets.Count < best.Sheets.Count)
                                isBetter = true;
                        }
                    }
                    else if (r.Yield > best.Yield + Tolerances.Score)
                        isBetter = true;
                    else if (Math.Abs(r.Yield - best.Yield) < Tolerances.Score && r.Sheets.Count < best.Sheets.Count)
                        isBetter = true;
                }
                if (isBetter)
                {
                    best = r;
                }

                // Stops once the best result places everything within the area-based sheet bound.
                if (IsAtTheoreticalBest(best, theoreticalMinSheets))
                    break;
            }

            if (best != null) ApplyTrimMetadata(best, trim);

            return best;
        }

        /// <summary>
        /// Dispatches on config.Strategy. Every branch except SmartAuto works on one ordered list
        /// built from Clone() of each part. Every result gets RunTime and the given trims stamped
        /// on it at the end.
        /// </summary>
        private static PackingResult OptimizeWithConfig(List<Part> parts, double sw, double sh, double kerf, SheetEdgeTrims trim, CutStrategyConfig config, List<Sheet> inHouseSheets = null)
        {
            // SmartAuto runs the three config-aware strategies and picks among them, with the
            // manual-saw override off.
            if (config.Strategy == CuttingStrategy.SmartAuto)
                return OptimizeMultiStrategyInternal(parts, sw, sh, kerf, trim, manualSaw: false, allowRotation: config.AllowPartRotation, config, inHouseSheets);

            var toPlace = OrderPartsAdaptive(parts.Select(p => p.Clone()), sw, sh,
                config.AllowPartRotation, config.Priority, config.LargestPartsFirst);
            PackingResult r;

            switch (config.Strategy)
            {
                case CuttingStrategy.RipFirstThenCrosscut:
                    // Rip-first uses the column packer, so rips run the height of the sheet and
                    // parts stack inside each column.
                    r = OptimizeColumn(toPlace, sw, sh, kerf, trim, config.AllowPartRotation, inHouseSheets,
                        config.MinimizeGaps, config);
                    r.StrategyName = "Rip first, then crosscut (columns)";
                    break;
                case CuttingStrategy.CrosscutFirstThenRip:
                    // Mirror the sheet, trims, in-house stock and parts, pack rows, then mirror back.
                    var swappedTrim = trim.ForSwappedSheetDimensions();
                    // Packs as if the sheet were turned. Every part's width and height are swapped
                    // and OptimizeShelf runs on an sh × sw sheet, so its shelves become columns
                    // once mirrored back. Example: on a 96×48 sheet, a 30×10 part is packed as
                    // 10×30 on a 48×96 sheet; if placed at (0.5, 20.125), it comes back at
                    // (20.125, 0.5) with size 30×10.
                    foreach (var part in toPlace)
                        (part.Width, part.Height) = (part.Height, part.Width);
                    // In-house stock is passed as new Sheet objects with swapped custom sizes.
                    // OptimizeShelf builds its own sheets from them, so the caller's stock objects
                    // are left unchanged.
                    r = OptimizeShelf(toPlace, sh, sw, kerf, swappedTrim, config.AllowPartRotation,
                        inHouseSheets?.Select(s => new Sheet { CustomWidth = s.CustomHeight, CustomHeight = s.CustomWidth, MaterialSpecies = s.MaterialSpecies }).ToList(),
                        config.MinimizeGaps, config);
                    // Swaps the custom sizes back on every result sheet; the null sizes of
                    // standard sheets stay null.
                    foreach (var sheet in r.Sheets)
                        (sheet.CustomWidth, sheet.CustomHeight) = (sheet.CustomHeight, sheet.CustomWidth);
                    foreach (var part in toPlace)
                    {
                        // Each part is mirrored back across the diagonal. X and Y swap and width
                        // and height swap; Rotated already tells whether the part was turned. The
                        // sheet size and trims are then restored to the real orientation.
                        (part.X, part.Y, part.Width, part.Height) = (part.Y, part.X, part.Height, part.Width);
                    }
                    // The result was built with swapped dimensions and trims, so the real ones are
                    // put back here.
                    r.SheetWidth = sw;
                    r.SheetHeight = sh;
                    ApplyTrimMetadata(r, trim);
                    r.StrategyName = "Crosscut-First";
                    break;
                case CuttingStrategy.GuillotineOnly:
                    // Pure recursive table-saw cuts — no shelving needed.
                    r = OptimizeGuillotine(toPlace, sw, sh, kerf, trim, config.AllowPartRotation, inHouseSheets, config);
                    r.StrategyName = "Guillotine";
                    break;
                case CuttingStrategy.AdvancedNesting:
                    // Guillotine packing when safe cuts are preferred, otherwise Max-Rects.
                    if (config.PrioritizeSafeCuts)
                    {
                        r = OptimizeGuillotine(toPlace, sw, sh, kerf, trim, config.AllowPartRotation, inHouseSheets, config);
                        r.StrategyName = "Advanced Nesting (Safe)";
                    }
                    else
                    {
                        bool requireGuillotine = config.RequireFullRipAndCrosscutPerSheet || config.DisableNonGuillotineGaps;
                        r = OptimizeMaxRects(toPlace, sw, sh, kerf, trim, config.AllowPartRotation, inHouseSheets,
                            config, requireGuillotine);
                        r.StrategyName = requireGuillotine ? "Advanced Nesting (Guillotine)" : "Advanced Nesting";
                    }
                    break;
                case CuttingStrategy.CncNesting:
                    // CNC nesting always uses free MaxRects splits, but still passes config so
                    // that grain rules and the minimum safe piece size apply.
                    r = OptimizeMaxRects(toPlace, sw, sh, kerf, trim, config.AllowPartRotation, inHouseSheets,
                        config, requireGuillotineSplit: false);
                    r.StrategyName = "CNC Nesting";
                    break;
                default:
                    // Shelf packing as the universal fallback (all orientations, any depth)
                    r = OptimizeShelf(toPlace, sw, sh, kerf, trim, config.AllowPartRotation, inHouseSheets,
                        config.MinimizeGaps, config);
                    r.StrategyName = "Default (Shelf)";
                    break;
            }

            r.RunTime = DateTime.Now;
            // Stamping the trims last means EdgeTrims matches the real-orientation trims in every
            // branch.
            ApplyTrimMetadata(r, trim);
            return r;
        }
    }
}
