/*
 * Prepares and runs cut optimizations from the editable parts grid. Sheet runs are gated by a
 * validator that throws on bad job or library stock values and only posts a status warning for
 * material labels missing from the library. Grid rows are expanded into one Part per unit, with
 * length/width order and grain set from global toggles. The solid-wood command validates, builds
 * parts, settles mixed species, normalizes orientation, runs the optimizer on a background task,
 * then fills the summary labels, layouts and cached result. Each sheet runner runs both a strict
 * and a rip-first config, returns one of them, and records the other's yield and sheet count plus
 * flags for whether the strips form clear rip lanes.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using QuareTro.Models;
using QuareTro.Services;

namespace QuareTro.Wpf.ViewModels
{
    public partial class MainViewModel : ObservableObject
    {
        /// <summary>
        /// Gathers every stock problem into one list before throwing a single
        /// InvalidOperationException, so the user sees all bad values at once rather than one per
        /// attempt.
        /// </summary>
        private void ValidateSheetStockJobInputs(IReadOnlyCollection<PartRow> candidateRows)
        {
            var stockErrors = new List<string>();
            // Zero or negative sheet dimensions block the run; the values are echoed with up to
            // three decimals.
            if (SheetWidth <= 0 || SheetHeight <= 0)
            {
                stockErrors.Add(
                    $"Sheet size is {SheetWidth:0.###}\" x {SheetHeight:0.###}\" — both must be greater than zero.");
            }

            // Kerf must be strictly positive, so a kerf of exactly zero is rejected just like a
            // negative one.
            if (Kerf <= 0)
            {
                stockErrors.Add(
                    $"Kerf is {Kerf:0.####}\" — set a blade kerf (typically 0.125\" for a full-kerf blade or 0.09375\" for thin kerf).");
            }

            // Unlike kerf, an edge trim of zero is accepted; only negative trim is an error.
            if (EdgeTrim < 0)
            {
                stockErrors.Add($"Edge trim is {EdgeTrim:0.###}\" — must be zero or positive.");
            }

            // Library rows with blank names are skipped, and rows whose trimmed names match
            // case-insensitively collapse to the first one, so "Birch Ply" and " birch ply "
            // resolve to the same entry.
            var libraryByName = MaterialLibrary
                .Where(m => !string.IsNullOrWhiteSpace(m.DisplayName))
                .GroupBy(m => m.DisplayName.Trim(), StringComparer.OrdinalIgnoreCase)
                .ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase);

            // Blank or null grid materials are dropped here, so rows without a material never
            // count as missing from the library.
            var referencedMaterials = candidateRows
                .Select(r => r.Material?.Trim() ?? string.Empty)
                .Where(s => s.Length > 0)
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .ToList();

            var missingLibraryRows = new List<string>();
            var badLibraryDimensions = new List<string>();

            foreach (var materialName in referencedMaterials)
            {
                // Unknown labels are noted and skip the dimension checks; they only produce a
                // warning further down.
                if (!libraryByName.TryGetValue(materialName, out var material))
                {
                    missingLibraryRows.Add(materialName);
                    continue;
                }

                // Materials accepted by IsSolidWoodLibraryMaterial skip the sheet size, kerf and
                // trim checks below.
                if (IsSolidWoodLibraryMaterial(material))
                {
                    continue;
                }

                // Collects every bad field for one material into a single entry, e.g. a row with
                // width 0, height 96 and kerf 0 becomes "'Oak Ply' (sheet size 0x96, kerf 0")".
                var dimIssues = new List<string>();
                if (material.SheetWidth <= 0 || material.SheetHeight <= 0)
                {
                    dimIssues.Add($"sheet size {material.SheetWidth:0.###}x{material.SheetHeight:0.###}");
                }

                if (material.KerfInches <= 0)
                {
                    dimIssues.Add($"kerf {material.KerfInches:0.####}\"");
                }

                if (material.EdgeTrimInches < 0)
                {
                    dimIssues.Add($"edge trim {material.EdgeTrimInches:0.###}\"");
                }

                if (dimIssues.Count > 0)
                {
                    badLibraryDimensions.Add($"'{materialName}' ({string.Join(", ", dimIssues)})");
                }
            }

            if (badLibraryDimensions.Count > 0)
            {
                // Lists at most four materials; with six bad rows the text shows the first four
                // followed by "; ...".
                var sample = string.Join("; ", badLibraryDimensions.Take(4));
                if (badLibraryDimensions.Count > 4)
                {
                    sample += "; ...";
                }

                stockErrors.Add("These Material Library rows have bad values: " + sample + ".");
            }

            // The throw comes before the missing-material warning, so when an error is thrown that
            // heads-up text is never set.
            if (stockErrors.Count > 0)
            {
                throw new InvalidOperationException(
                    "Can't start sheet optimization.\n\n• " + string.Join("\n• ", stockErrors) +
                    "\n\nOpen the Material Library, enter the sheet width / height, kerf, and edge trim on the material row, then click Apply.");
            }

            // Missing labels do not stop the run; this only sets the status text, trimmed to four
            // names plus ", ..." when there are more.
            if (missingLibraryRows.Count > 0)
            {
                var sample = string.Join(", ", missingLibraryRows.Take(4));
                if (missingLibraryRows.Count > 4)
                {
                    sample += ", ...";
                }

                StatusMessage =
                    $"Heads up: {missingLibraryRows.Count} material label(s) not in the Material Library ({sample}). " +
                    "Using the current sheet size / kerf / edge trim from the job.";
            }
        }
        /// <summary>
        /// Rows with a blank name or a non-positive width, height or quantity are silently skipped;
        /// every other row yields Quantity separate Part objects.
        /// </summary>
        private List<Part> BuildPartsFromGrid()
        {
            var list = new List<Part>();
            foreach (var row in Parts)
            {
                if (string.IsNullOrWhiteSpace(row.Name) || row.Width <= 0 || row.Height <= 0 || row.Quantity <= 0) continue;

                for (int i = 0; i < row.Quantity; i++)
                {
                    // Grain applies only when the testing toggle is on and the material is not
                    // plain MDF; otherwise the part gets no grain and direction "None".
                    var plainMdfRow = IsNonVeneeredMdfMaterial(row.Material);
                    var grainEligibleRow = AssumeVisibleGrainForTesting && !plainMdfRow;
                    // With InputLengthThenWidthForSheetParts on, the grid's Height column is read
                    // as the length and stored in Part.Width, e.g. a row 12 wide by 30 high
                    // becomes a Part 30 wide by 12 high.
                    var partLength = InputLengthThenWidthForSheetParts ? row.Height : row.Width;
                    var partWidth = InputLengthThenWidthForSheetParts ? row.Width : row.Height;
                    // Every part gets the same direction, taken from the sheet's shape and the
                    // chosen grain edge (index 0 means along the long edge); a 48 x 96 sheet gives
                    // "Vertical" for index 0 and "Horizontal" for any other index.
                    var sheetGrain = AssumeVisibleGrainForTesting
                        ? GetSheetGrainDirectionLabel(SheetWidth, SheetHeight, SheetGrainEdgeIndex == 0)
                        : "None";

                    // Copies of a multi-quantity row get numbered ids, e.g. "Side" with quantity 3
                    // becomes Side_1, Side_2 and Side_3, while quantity 1 keeps the plain name.
                    var part = new Part
                    {
                        Id = row.Quantity > 1 ? $"{row.Name}_{i + 1}" : row.Name,
                        Width = partLength,
                        Height = partWidth,
                        MaterialType = InferMaterialTypeForGridRow(row.Material),
                        MaterialSpecies = row.Material?.Trim() ?? string.Empty,
                        // MDF has no grain axis, so MDF rows never get visible grain
                        // even if the global toggle is on.
                        HasVisibleGrain = grainEligibleRow,
                        GrainDirection = grainEligibleRow ? sheetGrain : "None"
                    };
                    list.Add(part);
                }
            }
            return list;
        }

        /// <summary>
        /// An empty label returns "Sheet" without a library lookup; otherwise the first library row
        /// whose trimmed name matches case-insensitively supplies the category, and no match passes
        /// an empty category to MaterialClassification.InferSheetOrSolid.
        /// </summary>
        private string InferMaterialTypeForGridRow(string materialLabel)
        {
            var species = materialLabel?.Trim() ?? string.Empty;
            if (species.Length == 0) return "Sheet";

            var category = MaterialLibrary
                .FirstOrDefault(m => !string.IsNullOrWhiteSpace(m.DisplayName) &&
                                     string.Equals(m.DisplayName.Trim(), species, StringComparison.OrdinalIgnoreCase))
                ?.Category?.Trim() ?? string.Empty;

            return MaterialClassification.InferSheetOrSolid(species, category, null);
        }

        /// <summary>
        /// Maps any casing of "Horizontal" or "Vertical" to its canonical spelling; null, blank or
        /// any other text becomes "None".
        /// </summary>
        private static string NormalizeGrainDirectionLabel(string? label)
        {
            if (string.IsNullOrWhiteSpace(label)) return "None";
            var t = label.Trim();
            if (t.Equals("Horizontal", StringComparison.OrdinalIgnoreCase)) return "Horizontal";
            if (t.Equals("Vertical", StringComparison.OrdinalIgnoreCase)) return "Vertical";
            return "None";
        }

        /// <summary>
        /// Returns "Horizontal" when grain runs along the sheet's width axis; a square sheet counts
        /// as wider, so 48 x 48 with grainAlongLong gives "Horizontal", and non-positive dimensions
        /// fall back to "Vertical".
        /// </summary>
        private static string GetSheetGrainDirectionLabel(double sheetWidth, double sheetHeight, bool grainAlongLong)
        {
            if (sheetWidth <= 0 || sheetHeight <= 0) return "Vertical";
            var wider = sheetWidth >= sheetHeight;
            var along = grainAlongLong ? wider : !wider;
            return along ? "Horizontal" : "Vertical";
        }

        /// <summary>
        /// True only when the name contains "mdf" and neither "veneer" nor the spelling "venner",
        /// all case-insensitive substring checks; "MDF 3/4" is true, "Walnut Veneer MDF" is false,
        /// blank is false.
        /// </summary>
        private static bool IsNonVeneeredMdfMaterial(string? materialName)
        {
            if (string.IsNullOrWhiteSpace(materialName))
            {
                return false;
            }

            var trimmed = materialName.Trim();
            if (trimmed.IndexOf("mdf", StringComparison.OrdinalIgnoreCase) < 0)
            {
                return false;
            }

            return trimmed.IndexOf("veneer", StringComparison.OrdinalIgnoreCase) < 0 &&
                   trimmed.IndexOf("venner", StringComparison.OrdinalIgnoreCase) < 0;
        }

        /// <summary>
        /// Counts placed sheet parts that kept their input orientation, were rotated,
        /// or could not be matched to an input part.
        /// </summary>
        private static (int Normal, int Rotated, int Unknown) AuditPlacedPartOrientation(
            IReadOnlyCollection<Part> inputParts,
            PackingResult result)
        {
            // Input sizes are pooled per id, so duplicate ids share one list; each match removes
            // one entry, which means two input copies can match two placed parts and a third
            // placed part with that id counts as unknown.
            var buckets = inputParts
                .GroupBy(p => p.Id, StringComparer.OrdinalIgnoreCase)
                .ToDictionary(
                    g => g.Key,
                    g => g.Select(p => (p.Width, p.Height)).ToList(),
                    StringComparer.OrdinalIgnoreCase);

            var normal = 0;
            var rotated = 0;
            var unknown = 0;

            foreach (var placed in result.Sheets.SelectMany(s => s.PlacedParts))
            {
                if (!buckets.TryGetValue(placed.Id, out var dims) || dims.Count == 0)
                {
                    unknown++;
                    continue;
                }

                // The unrotated match is tried first, so a square part is always counted as normal
                // rather than rotated.
                var idx = dims.FindIndex(d =>
                    NearlyEqual(d.Width, placed.Width) && NearlyEqual(d.Height, placed.Height));
                if (idx >= 0)
                {
                    normal++;
                    dims.RemoveAt(idx);
                    continue;
                }

                // Only when no unrotated size fits is the swapped width/height tried; a part
                // matching neither way counts as unknown and removes nothing.
                idx = dims.FindIndex(d =>
                    NearlyEqual(d.Width, placed.Height) && NearlyEqual(d.Height, placed.Width));
                if (idx >= 0)
                {
                    rotated++;
                    dims.RemoveAt(idx);
                    continue;
                }

                unknown++;
            }

            return (normal, rotated, unknown);
        }

        /// <summary>
        /// A SmartAuto workflow is treated as the rip-first shop workflow.
        /// </summary>
        private static SheetCutWorkflow EffectiveSheetCutWorkflow(SheetCutWorkflow w) =>
            w == SheetCutWorkflow.SmartAuto
                ? SheetCutWorkflow.RipFirstThenCrosscutShop
                : w;

        /// <summary>
        /// Both commands below are disabled while IsOptimizationWorkRunning is true.
        /// </summary>
        private bool CanExecuteOptimization() => !IsOptimizationWorkRunning;

        [RelayCommand(CanExecute = nameof(CanExecuteOptimization))]
        private void ClearPartsGrid()
        {
            // An empty grid returns early so no confirmation dialog is shown.
            if (Parts.Count == 0)
            {
                StatusMessage = "The parts grid is already empty.";
                return;
            }

            // Any answer other than Yes leaves the grid and layout untouched.
            if (MessageBox.Show(
                    $"Remove all {Parts.Count} row(s) from the parts list and discard the last optimization layout on the Layout tab?",
                    "Clear grid",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Warning) != MessageBoxResult.Yes)
            {
                return;
            }

            ClearPartsListAndLayoutState();
            StatusMessage = "Parts list cleared. Import a new cut list or type rows in the grid.";
        }

        /// <summary>
        /// Empties the editable grid and any rendered cut diagram so a new session starts fresh.
        /// Does not change material library or parser settings.
        /// </summary>
        private void ClearPartsListAndLayoutState()
        {
            Parts.Clear();
            StrategyLabel = "Strategy: -";
            SheetsLabel = "Sheets used: -";
            PlacedLabel = "Placed parts: -";
            YieldLabel = "Yield: -";
            MaterialCostLabel = "Material est: -";
            LayoutSheets.Clear();
            LayoutSheetRows.Clear();
            SolidBracketLayouts.Clear();
            // Solid-layout state is cleared along with the sheet layouts, so a later sheet run
            // does not start in solid layout mode.
            ClearSolidPanelGlueUpPlan();
            IsSolidLayoutMode = false;
            LayoutHeader = "No cut layout yet. Run optimization first.";
            LayoutMeta = string.Empty;
            // Both cached results and all strict/rip comparison values are reset, so later label
            // refreshes cannot show figures from the discarded layout.
            _lastOptimizationResult = null;
            _lastSolidOptimizationResult = null;
            _lastSheetLayoutWorkflow = null;
            _lastYieldRipFirstShop = null;
            _lastYieldStrict = null;
            _lastSheetsRipFirstShop = null;
            _lastSheetsStrict = null;
            _lastOptimizeAppliedStrictSheetGuard = false;
            ImportStatusLevel = 0;
            ImportStatusBannerText = string.Empty;
            // These refreshes run after every field is reset, so they read the cleared state.
            RefreshPartLabelPrintAvailability();
            RefreshLayoutTabSheetOutcomeLabels();
            ClearPartsGridCommand.NotifyCanExecuteChanged();
        }

        [RelayCommand(CanExecute = nameof(CanExecuteOptimization))]
        private async Task OptimizeSolidWoodAsync()
        {
            // Any exception from validation, the empty-grid check or the optimizer lands in the
            // catch, which resets the labels and shows the blocked dialog.
            try
            {
                ValidateMaterialAssignments(solidRun: true);
                var partsFull = BuildPartsFromGrid();
                if (partsFull.Count == 0)
                {
                    throw new InvalidOperationException("Add at least one valid part row before running optimization.");
                }

                // The busy flag is cleared in finally on every exit, including the cancel return
                // below.
                IsSolidWoodOptimizationBusy = true;
                StatusMessage = "Running solid lumber optimization…";
                if (!ResolveMixedSpeciesSolidRun(partsFull, out var parts, out var mixedSpeciesNotice))
                {
                    StatusMessage = "Solid optimization cancelled.";
                    return;
                }

                // The count of normalized parts is reported in the summary only when it is above
                // zero.
                var partsNormalizedCount = NormalizeSolidPartOrientation(parts);
                // Every part is forced to "Solid" here, whatever type was inferred for its grid
                // row.
                foreach (var part in parts)
                {
                    part.MaterialType = "Solid";
                }

                // With the preference off, an empty list of preferred widths is passed.
                var preferredStockWidths = UsePreferredSolidStockWidths
                    ? GetPreferredSolidStockWidthsInInches()
                    : new List<double>();

                var requirements =
                    new QuareTro.Services.SolidLumberOptimizer.StockRequirements
                    {
                        ExtraWidth = SolidExtraWidth,
                        ExtraLength = SolidExtraLength,
                        CrosscutGap = SolidCrosscutGap,
                        EdgeTrim = SolidEdgeTrim,
                        BoardStartTrim = SolidBoardStartTrim,
                        BoardEndTrim = SolidBoardEndTrim,
                        PreferredStockWidths = preferredStockWidths
                    };

                // The background task gets a separate list built from each part's Clone() instead
                // of the parts list itself; ConfigureAwait(true) resumes on the UI thread so the
                // label and collection updates below run there.
                var runSnap = parts.ConvertAll(p => p.Clone());
                var result = await Task.Run(() => QuareTro.Services.SolidLumberOptimizer.OptimizeLinear(
                    runSnap,
                    SolidKerfWidth,
                    SolidBoardLength,
                    null,
                    requirements)).ConfigureAwait(true);

                var boardsUsed = result.Brackets.Sum(b => b.Boards.Count);
                var placedParts = result.Brackets
                    .SelectMany(b => b.Boards)
                    .SelectMany(b => b.PlacedParts)
                    .Count();
                // Used area is boards times bracket width times board length, e.g. three boards 6"
                // wide and 96" long give 1728 square inches.
                var usedArea = result.Brackets.Sum(b => b.Boards.Count * b.Width * b.BoardLength);
                var placedArea = result.Brackets
                    .SelectMany(b => b.Boards)
                    .SelectMany(b => b.PlacedParts)
                    .Sum(p => p.Width * p.Height);
                // Yield is 0 when no boards are used; placing 1200 square inches on those 1728
                // gives about 0.694, shown as roughly 69.44%.
                var yield = usedArea > 0 ? placedArea / usedArea : 0;
                var (estimatedBoardFeet, estimatedMaterialCost) = EstimateSolidMaterialCost(result);

                StrategyLabel = "Strategy: Solid Wood Only";
                SheetsLabel = $"Boards used: {boardsUsed}";
                PlacedLabel = $"Placed parts: {placedParts}";
                YieldLabel = usedArea > 0 ? $"Yield: {yield:P2}" : "Yield: -";
                // The cost label appears only when the estimate is above zero; otherwise it shows
                // "-".
                MaterialCostLabel = estimatedMaterialCost > 0
                    ? $"Material est: ${estimatedMaterialCost:0.00} ({estimatedBoardFeet:0.##} BdFt @ {SolidNominalThicknessInches:0.###}\" thick)"
                    : "Material est: -";
                var message = new StringBuilder();
                if (!string.IsNullOrWhiteSpace(mixedSpeciesNotice))
                {
                    message.AppendLine(mixedSpeciesNotice);
                    message.AppendLine();
                }

                message.AppendLine($"Brackets: {result.Brackets.Count}");
                message.AppendLine($"Unplaced parts: {result.UnplacedParts.Count}");
                message.AppendLine();

                // Brackets are listed narrowest first, each with its board count and placed-part
                // count.
                foreach (var bracket in result.Brackets.OrderBy(b => b.Width))
                {
                    var placedInBracket = bracket.Boards.SelectMany(b => b.PlacedParts).Count();
                    message.AppendLine(
                        $"{bracket.Name} × {FormatDimension(bracket.BoardLength)}: {bracket.Boards.Count} board(s), {placedInBracket} part(s)");
                }

                if (partsNormalizedCount > 0)
                {
                    message.AppendLine();
                    message.AppendLine($"Normalized {partsNormalizedCount} part(s) to solid orientation (narrow edge used as board width).");
                }

                AppendUnplacedParts(message, result.UnplacedParts);

                StatusMessage = message.ToString();
                BuildSolidBoardLayouts(result);
                // The sheet result is cleared so only the solid result stays cached after this
                // run; the view then switches to the layout tab.
                _lastOptimizationResult = null;
                RefreshPartLabelPrintAvailability();
                _lastSolidOptimizationResult = result;
                ActiveTabIndex = TabLayout;
                RefreshLayoutTabSheetOutcomeLabels();
            }
            catch (Exception ex)
            {
                // On failure the labels drop to placeholders and the solid result is cleared; the
                // sheet result is left as it was.
                IsSolidWoodOptimizationBusy = false;
                StrategyLabel = "Strategy: Error";
                SheetsLabel = "Boards used: -";
                PlacedLabel = "Placed parts: -";
                YieldLabel = "Yield: -";
                MaterialCostLabel = "Material est: -";
                StatusMessage = "Solid optimization failed: " + ex.Message;
                ShowOptimizationBlockedDialog(ex, solidRun: true);
                _lastSolidOptimizationResult = null;
                RefreshLayoutTabSheetOutcomeLabels();
            }
            finally
            {
                IsSolidWoodOptimizationBusy = false;
            }
        }

        /// <summary>
        /// Groups parts by species and orders the groups by size, largest first with ties broken by
        /// name, so species[0] is the primary species.
        /// </summary>
        private bool ResolveMixedSpeciesSolidRun(List<Part> parts, out List<Part> runParts, out string notice)
        {
            runParts = parts;
            notice = string.Empty;

            var species = parts
                .GroupBy(GetSpeciesKey, StringComparer.OrdinalIgnoreCase)
                .OrderByDescending(g => g.Count())
                .ThenBy(g => g.Key, StringComparer.OrdinalIgnoreCase)
                .ToList();
            // Below the threshold every part is kept; a notice is produced only when more than one
            // species is present.
            if (species.Count < ManySpeciesWarningThreshold)
            {
                notice = species.Count > 1
                    ? $"Species groups: {species.Count} (optimized separately by species)."
                    : string.Empty;
                return true;
            }

            // A stored mode is used directly; only AskEachRun shows the dialogs below.
            var mode = _mixedSpeciesSolidRunMode;
            if (mode == MixedSpeciesSolidRunMode.AskEachRun)
            {
                var preview = BuildSpeciesPreview(species);
                var choice = MessageBox.Show(
                    $"This cut list contains {species.Count} different species.{Environment.NewLine}{Environment.NewLine}" +
                    "Choose how to run solid optimization:" + Environment.NewLine +
                    "Yes = use primary species only (best for single-species jobs)" + Environment.NewLine +
                    "No = keep species separated (current behavior)" + Environment.NewLine +
                    "Cancel = stop and adjust parts/materials" +
                    $"{Environment.NewLine}{Environment.NewLine}Species preview:{Environment.NewLine}{preview}",
                    "Many Wood Species Detected",
                    MessageBoxButton.YesNoCancel,
                    MessageBoxImage.Warning);
                // Cancel returns false, which the caller turns into "Solid optimization
                // cancelled."
                if (choice == MessageBoxResult.Cancel)
                {
                    return false;
                }

                // Yes runs only the primary species and No keeps species separated.
                mode = choice == MessageBoxResult.Yes
                    ? MixedSpeciesSolidRunMode.UsePrimarySpeciesOnly
                    : MixedSpeciesSolidRunMode.KeepSpeciesSeparated;
                var rememberChoice = MessageBox.Show(
                    "Remember this mixed-species choice for future solid runs?" +
                    "\n\nYes = remember this choice" +
                    "\nNo = ask each time",
                    "Remember Choice",
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Question);
                // The choice is stored and saved with SaveUiPreferences only on Yes; otherwise it
                // applies to this run only.
                if (rememberChoice == MessageBoxResult.Yes)
                {
                    _mixedSpeciesSolidRunMode = mode;
                    SaveUiPreferences();
                }
            }

            // Keeps only parts of the largest group, e.g. 10 Oak, 4 Maple and 2 Cherry parts run
            // just the 10 Oak parts.
            if (mode == MixedSpeciesSolidRunMode.UsePrimarySpeciesOnly)
            {
                var primaryKey = species[0].Key;
                runParts = parts.Where(p =>
                    string.Equals(GetSpeciesKey(p), primaryKey, StringComparison.OrdinalIgnoreCase)).ToList();
                notice = $"Mixed species detected ({species.Count}). Optimized primary species only: {primaryKey} ({runParts.Count} parts).";
                return runParts.Count > 0;
            }

            // Any other mode passes every part through unchanged, with a notice that species are
            // optimized as separate groups.
            notice = $"Mixed species detected ({species.Count}). Optimized as separate species groups.";
            return true;
        }

        /// <summary>
        /// Parts with a blank species share the key "Unspecified", so they form one group.
        /// </summary>
        private static string GetSpeciesKey(Part part)
        {
            if (!string.IsNullOrWhiteSpace(part.MaterialSpecies))
            {
                return part.MaterialSpecies.Trim();
            }

            return "Unspecified";
        }

        private PackingResult RunSheetOptimizationWithStrictSheetGuard(
            List<Part> parts,
            CutStrategyConfig strictConfig)
        {
            // Both configs run on the same parts; the strict result is always returned and the
            // rip-first run is only used for comparison.
            var strict = RunSheetOptimizationGrouped(parts, strictConfig);
            var ripSnapshot = RunSheetOptimizationGrouped(parts, BuildRipFirstShopConfig(strictConfig));

            strict.StrictComparisonYield = strict.Yield;
            strict.StrictComparisonSheetCount = strict.Sheets.Count;
            strict.RipComparisonYield = ripSnapshot.Yield;
            strict.RipComparisonSheetCount = ripSnapshot.Sheets.Count;

            // The rip-lane check uses the strict config's saw trims, applied to the rip-first
            // layout.
            var trimsForStrip = strictConfig.GetSawConstrainedTrims();
            var ripLayoutOk = PlywoodOptimizer.IsVerticalStripRipLayoutOnAllSheets(
                ripSnapshot,
                SheetWidth,
                SheetHeight,
                trimsForStrip,
                EffectiveSheetKerf);

            // When rip-first would save sheets, a layout with clear vertical rip strips on every
            // sheet sets RipWouldSaveSheetsVsStrict, while one without them sets
            // RejectedLooseRipForMissingRipLanes.
            if (RipWouldSaveSheets(strict, ripSnapshot))
            {
                if (ripLayoutOk)
                {
                    strict.RipWouldSaveSheetsVsStrict = true;
                }
                else
                {
                    strict.RejectedLooseRipForMissingRipLanes = true;
                }
            }

            return strict;
        }

        private static bool RipWouldSaveSheets(PackingResult strict, PackingResult rip)
        {
            // Fewer rip sheets is enough, e.g. strict 5 against rip 4 returns true.
            if (rip.Sheets.Count < strict.Sheets.Count)
            {
                return true;
            }

            // Fewer unplaced parts also counts, even if rip uses more sheets: strict 5 sheets with
            // 1 unplaced against rip 6 sheets with 0 unplaced returns true.
            if (strict.UnplacedParts.Count > rip.UnplacedParts.Count)
            {
                return true;
            }

            return false;
        }

        private PackingResult RunSheetOptimizationWithRipFirstFallback(List<Part> parts, CutStrategyConfig ripConfig)
        {
            // The rip-first result is always the one returned; the strict run only supplies
            // comparison yield and sheet count.
            var chosen = RunSheetOptimizationGrouped(parts, ripConfig);
            var snapshot = RunSheetOptimizationGrouped(parts, BuildStrictShopConfig(ripConfig));

            chosen.RipComparisonYield = chosen.Yield;
            chosen.RipComparisonSheetCount = chosen.Sheets.Count;
            chosen.StrictComparisonYield = snapshot.Yield;
            chosen.StrictComparisonSheetCount = snapshot.Sheets.Count;

            var trimsForStrip = ripConfig.GetSawConstrainedTrims();
            // When the rip-first layout lacks clear vertical rip strips on any sheet, the result
            // is flagged but still returned.
            if (!PlywoodOptimizer.IsVerticalStripRipLayoutOnAllSheets(
                    chosen,
                    SheetWidth,
                    SheetHeight,
                    trimsForStrip,
                    EffectiveSheetKerf))
            {
                chosen.RipFirstLacksClearRipLanes = true;
            }

            return chosen;
        }

        /// <summary>
        /// Lists the first twelve unplaced parts under an "Unplaced:" heading; nothing when all were placed.
        /// </summary>
        private static void AppendUnplacedParts(StringBuilder message, List<Part> unplaced)
        {
            if (unplaced.Count == 0)
                return;

            message.AppendLine();
            message.AppendLine("Unplaced:");
            foreach (var part in unplaced.Take(12))
            {
                // Each line shows the id and its size with up to three decimals, e.g. "- Shelf_2
                // (23.5 x 11.25)".
                message.AppendLine($"- {part.Id} ({part.Width:0.###} x {part.Height:0.###})");
            }

            // A trailing "..." marks that more than twelve parts were unplaced.
            if (unplaced.Count > 12)
            {
                message.AppendLine("...");
            }
        }
    }
}
