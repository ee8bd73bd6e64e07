/*
 * Builds optimizer settings, runs sheet packing per material group, estimates solid-wood cost, and
 * handles the cut-list import, save and report-export commands for the main view model. A sheet
 * run goes through RunSheetOptimizationGrouped, which splits parts by trimmed species and
 * thickness and merges the per-group PlywoodOptimizer results. Solid-wood cost reads the last
 * stored solid result: bracket names give a species, and the species is priced against the
 * material library. Import reads CSV/text through CsvPartListImporter or a JSON export converted
 * to the same row type, and records the source path that SavePartsList reuses. Shared state lives
 * on the view model: Parts, the status/banner properties, _currentPartsListPath and the last
 * optimization results.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Win32;
using QuareTro.Models;
using QuareTro.Services;
using QuareTro.Wpf.Services;
using MaterialOptionRow = QuareTro.Wpf.ViewModels.MainViewModel.MaterialOptionRow;

namespace QuareTro.Wpf.ViewModels
{
    public partial class MainViewModel : ObservableObject
    {
        /// <summary>
        /// Copies the source settings with the GuillotineOnly strategy and forces the three safety
        /// flags on. Any field added to CutStrategyConfig must be copied here too or it drops back
        /// to its default.
        /// </summary>
        private static CutStrategyConfig BuildStrictShopConfig(CutStrategyConfig source)
        {
            // Strategy is fixed to GuillotineOnly, and PrioritizeSafeCuts,
            // RequireFullRipAndCrosscutPerSheet and DisableNonGuillotineGaps are set to true
            // whatever the source holds; every other field is copied unchanged.
            return new CutStrategyConfig
            {
                Strategy = CuttingStrategy.GuillotineOnly,
                Priority = source.Priority,
                KerfWidth = source.KerfWidth,
                EdgeTrim = source.EdgeTrim,
                TrimLeft = source.TrimLeft,
                TrimRight = source.TrimRight,
                TrimTop = source.TrimTop,
                TrimBottom = source.TrimBottom,
                MaterialHasGrain = source.MaterialHasGrain,
                MatchGrainDirection = source.MatchGrainDirection,
                MinimizeGaps = source.MinimizeGaps,
                LargestPartsFirst = source.LargestPartsFirst,
                GroupSimilarCuts = source.GroupSimilarCuts,
                AllowPartRotation = source.AllowPartRotation,
                MinimumSafePieceSize = source.MinimumSafePieceSize,
                PrioritizeSafeCuts = true,
                RequireFullRipAndCrosscutPerSheet = true,
                DisableNonGuillotineGaps = true,
                MaxRipWidth = source.MaxRipWidth,
                TableSawType = source.TableSawType,
                CrosscutCapacity = source.CrosscutCapacity,
                SheetWidth = source.SheetWidth,
                SheetHeight = source.SheetHeight,
                SolidBoardLength = source.SolidBoardLength,
                SolidKerfWidth = source.SolidKerfWidth,
                SolidExtraWidth = source.SolidExtraWidth,
                SolidExtraLength = source.SolidExtraLength,
                SolidCrosscutGap = source.SolidCrosscutGap,
                SolidEdgeTrim = source.SolidEdgeTrim,
                SolidBoardStartTrim = source.SolidBoardStartTrim,
                SolidBoardEndTrim = source.SolidBoardEndTrim,
                SolidAdditionalStockWidthsCsv = source.SolidAdditionalStockWidthsCsv
            };
        }

        /// <summary>
        /// Produces the same copy as BuildStrictShopConfig, but with the RipFirstThenCrosscut
        /// strategy; the three safety flags are still forced to true, and any new CutStrategyConfig
        /// field has to be copied here as well.
        /// </summary>
        private static CutStrategyConfig BuildRipFirstShopConfig(CutStrategyConfig strictSource)
        {
            return new CutStrategyConfig
            {
                Strategy = CuttingStrategy.RipFirstThenCrosscut,
                Priority = strictSource.Priority,
                KerfWidth = strictSource.KerfWidth,
                EdgeTrim = strictSource.EdgeTrim,
                TrimLeft = strictSource.TrimLeft,
                TrimRight = strictSource.TrimRight,
                TrimTop = strictSource.TrimTop,
                TrimBottom = strictSource.TrimBottom,
                MaterialHasGrain = strictSource.MaterialHasGrain,
                MatchGrainDirection = strictSource.MatchGrainDirection,
                MinimizeGaps = strictSource.MinimizeGaps,
                LargestPartsFirst = strictSource.LargestPartsFirst,
                GroupSimilarCuts = strictSource.GroupSimilarCuts,
                AllowPartRotation = strictSource.AllowPartRotation,
                MinimumSafePieceSize = strictSource.MinimumSafePieceSize,
                PrioritizeSafeCuts = true,
                RequireFullRipAndCrosscutPerSheet = true,
                DisableNonGuillotineGaps = true,
                MaxRipWidth = strictSource.MaxRipWidth,
                TableSawType = strictSource.TableSawType,
                CrosscutCapacity = strictSource.CrosscutCapacity,
                SheetWidth = strictSource.SheetWidth,
                SheetHeight = strictSource.SheetHeight,
                SolidBoardLength = strictSource.SolidBoardLength,
                SolidKerfWidth = strictSource.SolidKerfWidth,
                SolidExtraWidth = strictSource.SolidExtraWidth,
                SolidExtraLength = strictSource.SolidExtraLength,
                SolidCrosscutGap = strictSource.SolidCrosscutGap,
                SolidEdgeTrim = strictSource.SolidEdgeTrim,
                SolidBoardStartTrim = strictSource.SolidBoardStartTrim,
                SolidBoardEndTrim = strictSource.SolidBoardEndTrim,
                SolidAdditionalStockWidthsCsv = strictSource.SolidAdditionalStockWidthsCsv
            };
        }

        /// <summary>
        /// Splits parts into material-by-thickness groups so that no sheet mixes species or
        /// thickness, then packs each group with the same sheet size, kerf, trim, rotation and
        /// strategy settings.
        /// </summary>
        private PackingResult RunSheetOptimizationGrouped(List<Part> parts, CutStrategyConfig strategyConfig)
        {
            // The key uses the trimmed species with a case-sensitive match, and blank or null
            // species collapse to the empty string; so "Oak" and "Oak " share a group, while "oak"
            // and "Oak" do not.
            var groups = parts.GroupBy(p => (
                Material: string.IsNullOrWhiteSpace(p.MaterialSpecies) ? string.Empty : p.MaterialSpecies.Trim(),
                Thickness: p.Thickness)).ToList();

            // Zero or one group skips merging, and the optimizer's own result, including its
            // strategy name, is returned unchanged.
            if (groups.Count <= 1)
            {
                return PlywoodOptimizer.OptimizeMultiStrategy(
                    parts,
                    SheetWidth,
                    SheetHeight,
                    EffectiveSheetKerf,
                    EdgeTrim,
                    allowRotation: AllowRotation,
                    config: strategyConfig);
            }

            // The merged result has uniform edge trims built from EdgeTrim and a fresh timestamp;
            // its sheets and unplaced parts are filled from each group below.
            var merged = new PackingResult
            {
                SheetWidth = SheetWidth,
                SheetHeight = SheetHeight,
                EdgeTrim = EdgeTrim,
                EdgeTrims = SheetEdgeTrims.Uniform(EdgeTrim),
                RunTime = DateTime.Now
            };

            string? strategyName = null;
            // Groups come in the order their first part appears in the list, so merged sheets are
            // appended in that order.
            foreach (var group in groups)
            {
                var groupParts = group.ToList();
                var groupResult = PlywoodOptimizer.OptimizeMultiStrategy(
                    groupParts,
                    SheetWidth,
                    SheetHeight,
                    EffectiveSheetKerf,
                    EdgeTrim,
                    allowRotation: AllowRotation,
                    config: strategyConfig);

                merged.Sheets.AddRange(groupResult.Sheets);
                merged.UnplacedParts.AddRange(groupResult.UnplacedParts);
                // Keeps the first non-null strategy name reported by a group; the names of later
                // groups are ignored.
                strategyName ??= groupResult.StrategyName;
            }

            // Example: two groups reporting "Guillotine" give "Guillotine (grouped by material x
            // thickness: 2 groups)".
            var chosen = string.IsNullOrEmpty(strategyName) ? "Configured strategy" : strategyName!;
            merged.StrategyName = $"{chosen} (grouped by material x thickness: {groups.Count} groups)";
            return merged;
        }

        /// <summary>
        /// Formats one bullet line per species with its part count, showing at most
        /// MixedSpeciesPreviewLimit lines and adding a summary line for the rest.
        /// </summary>
        private static string BuildSpeciesPreview(IEnumerable<IGrouping<string, Part>> grouped)
        {
            // The groups are materialized once, so the count below and the Take above read the
            // same list.
            var list = grouped.ToList();
            var preview = string.Join(Environment.NewLine, list.Take(MixedSpeciesPreviewLimit).Select(g => $"• {g.Key}: {g.Count()} part(s)"));
            if (list.Count > MixedSpeciesPreviewLimit)
                preview += $"{Environment.NewLine}• ... ({list.Count - MixedSpeciesPreviewLimit} more species)";
            return preview;
        }

        /// <summary>
        /// Maps the solid-wood allowance settings onto optimizer stock requirements; when preferred
        /// widths are turned off, an empty list is passed rather than null.
        /// </summary>
        private SolidLumberOptimizer.StockRequirements BuildSolidRequirementsFromSettings()
        {
            return new SolidLumberOptimizer.StockRequirements
            {
                ExtraWidth = SolidExtraWidth,
                ExtraLength = SolidExtraLength,
                CrosscutGap = SolidCrosscutGap,
                EdgeTrim = SolidEdgeTrim,
                BoardStartTrim = SolidBoardStartTrim,
                BoardEndTrim = SolidBoardEndTrim,
                PreferredStockWidths = UsePreferredSolidStockWidths
                    ? GetPreferredSolidStockWidthsInInches()
                    : new List<double>()
            };
        }

        /// <summary>
        /// The CSV holds widths in the current display unit, and a throwaway config is built only
        /// to reuse its parser; metric values are divided by 25.4, so "152.4" becomes 6 inches.
        /// </summary>
        private List<double> GetPreferredSolidStockWidthsInInches()
        {
            var cfg = new CutStrategyConfig { SolidAdditionalStockWidthsCsv = SolidAdditionalStockWidthsCsv ?? string.Empty };
            var fromCsv = cfg.GetSolidAdditionalStockWidths();
            if (!UseMetricDisplay)
                return fromCsv;
            return fromCsv.Select(w => w / 25.4).ToList();
        }

        /// <summary>Keeps the CSV stock widths consistent with the dimension display mode.</summary>
        private void ConvertSolidAdditionalStockWidthsForModeChange(DimensionDisplayMode fromMode, DimensionDisplayMode toMode)
        {
            // Only a change between metric and a non-metric mode needs conversion; any other pair
            // of modes leaves the CSV text as it is.
            var fromMetric = fromMode == DimensionDisplayMode.Metric;
            var toMetric = toMode == DimensionDisplayMode.Metric;
            if (fromMetric == toMetric)
                return;

            var cfg = new CutStrategyConfig { SolidAdditionalStockWidthsCsv = SolidAdditionalStockWidthsCsv ?? string.Empty };
            // The values are parsed in the unit of fromMode, despite the variable name; an empty
            // or unparseable list leaves the text untouched.
            var inches = cfg.GetSolidAdditionalStockWidths();
            if (inches.Count == 0)
                return;

            // Example: "6,8" in inches becomes 152.4 and 203.2 mm, written as "152.4,203.2";
            // converting back gives 6 and 8, written as "6,8".
            var displayValues = inches.Select(w => toMetric ? w * 25.4 : w / 25.4).ToList();
            // Invariant formatting keeps the decimal point as '.', so it can never be confused
            // with the ',' that separates entries.
            var invariant = System.Globalization.CultureInfo.InvariantCulture;
            var strings = displayValues.Select(w => toMetric
                ? w.ToString("0.#", invariant)
                : w.ToString("0.####", invariant)).ToList();
            SolidAdditionalStockWidthsCsv = string.Join(",", strings);
        }

        /// <summary>
        /// Returns board feet and cost summed over every bracket in a solid result; null or empty
        /// results give (0, 0).
        /// </summary>
        private (double totalBdFt, double totalCost) EstimateSolidMaterialCost(PackingResult result)
        {
            if (result?.Brackets == null || result.Brackets.Count == 0)
                return (0.0, 0.0);

            // Thickness is floored at 0.125 inch, so a zero or negative setting still yields a
            // positive volume.
            var thicknessInches = Math.Max(0.125, SolidNominalThicknessInches);
            var totalBdFt = 0.0;
            var totalCost = 0.0;
            foreach (var bracket in result.Brackets)
            {
                var boardCount = bracket.Boards?.Count ?? 0;
                // Brackets without boards or with a non-positive width or length add nothing to
                // either total.
                if (boardCount == 0 || bracket.Width <= 0 || bracket.BoardLength <= 0)
                    continue;
                // Board feet are width × length × thickness in inches divided by 144; for example,
                // 3 boards of 6 × 96 × 1 give 3 × 576 / 144 = 12 BdFt.
                var bracketVolumeBdFt = boardCount * bracket.Width * bracket.BoardLength * thicknessInches / 144.0;
                if (bracketVolumeBdFt <= 0)
                    continue;
                var species = ExtractSpeciesFromBracketName(bracket.Name);
                // An unpriced species costs 0, so its board feet still count toward the total but
                // add nothing to the cost.
                var pricePerBdFt = FindCostPerBdFt(species);
                totalBdFt += bracketVolumeBdFt;
                totalCost += bracketVolumeBdFt * pricePerBdFt;
            }
            return (totalBdFt, totalCost);
        }

        private void RefreshSolidMaterialCostLabelFromLastRun()
        {
            if (_lastSolidOptimizationResult == null) return;
            var (totalBdFt, totalCost) = EstimateSolidMaterialCost(_lastSolidOptimizationResult);
            // The label shows "-" whenever the total cost is zero, even when board feet were
            // found, for example when no species matched a priced material.
            MaterialCostLabel = totalCost > 0
                ? $"Material est: ${totalCost:0.00} ({totalBdFt:0.##} BdFt @ {SolidNominalThicknessInches:0.###}\" thick)"
                : "Material est: -";
        }

        /// <summary>
        /// Takes the text before the first " - " as the species; "Hard Maple - 6in" gives "Hard
        /// Maple". A name with no separator, or one starting with it, is returned whole and
        /// trimmed.
        /// </summary>
        private static string ExtractSpeciesFromBracketName(string bracketName)
        {
            if (string.IsNullOrWhiteSpace(bracketName))
                return string.Empty;

            const string separator = " - ";
            var idx = bracketName.IndexOf(separator, StringComparison.Ordinal);
            return idx > 0 ? bracketName[..idx].Trim() : bracketName.Trim();
        }

        /// <summary>
        /// Looks up a price in three passes of decreasing strictness, taking the first library
        /// entry in list order and only entries with a positive CostPerBdFt: exact name, then a
        /// name starting with the species, then a name contained in the species.
        /// </summary>
        private double FindCostPerBdFt(string species)
        {
            if (string.IsNullOrWhiteSpace(species)) return 0.0;

            var exact = MaterialLibrary.FirstOrDefault(m =>
                m.CostPerBdFt > 0 &&
                string.Equals(m.DisplayName, species, StringComparison.OrdinalIgnoreCase));
            if (exact != null) return exact.CostPerBdFt;

            // Example: species "Maple" finds nothing exact but matches an entry named "Maple
            // (Hard)" here.
            var prefix = MaterialLibrary.FirstOrDefault(m =>
                m.CostPerBdFt > 0 &&
                m.DisplayName.StartsWith(species, StringComparison.OrdinalIgnoreCase));
            if (prefix != null) return prefix.CostPerBdFt;

            // Example: species "Hard Maple 4/4" matches an entry named "Hard Maple", because the
            // species text contains that name.
            var contains = MaterialLibrary.FirstOrDefault(m =>
                m.CostPerBdFt > 0 &&
                species.Contains(m.DisplayName, StringComparison.OrdinalIgnoreCase));
            return contains?.CostPerBdFt ?? 0.0;
        }

        /// <summary>
        /// Mutates the parts in place so that Height holds the longer side, and returns how many
        /// were swapped; 20 × 8 becomes 8 × 20 and counts 1.
        /// </summary>
        private static int NormalizeSolidPartOrientation(List<Part> parts)
        {
            if (parts == null || parts.Count == 0)
            {
                return 0;
            }

            var normalizedCount = 0;
            foreach (var part in parts)
            {
                // Null parts and parts with a non-positive dimension are left as they are and not
                // counted.
                if (part == null || part.Width <= 0 || part.Height <= 0)
                {
                    continue;
                }

                // Keep the longer dimension as Height.
                if (part.Width <= part.Height)
                {
                    // Square parts and parts that are already upright are skipped, so calling this
                    // again swaps nothing.
                    continue;
                }

                var oldWidth = part.Width;
                part.Width = part.Height;
                part.Height = oldWidth;
                normalizedCount++;
            }

            return normalizedCount;
        }

        /// <summary>
        /// Returns false without changing Parts whenever the demo file is missing or yields no
        /// rows; the two flags decide whether failures raise a dialog and whether the status
        /// properties are written.
        /// </summary>
        private bool TryLoadBundledDemoParts(bool showUiOnError, bool setStatusMessage)
        {
            var demoPath = SamplePartsListFiles.ResolveDemoCsvPath();
            if (demoPath == null)
            {
                if (showUiOnError)
                {
                    MessageBox.Show(
                        "The bundled demo cut list was not found next to the application.\n\n" +
                        "Expected: Assets\\Samples\\QuareTro-Demo-Narrow-Solid.csv",
                        "Load sample",
                        MessageBoxButton.OK,
                        MessageBoxImage.Warning);
                }
                return false;
            }

            // Importing happens before Parts is cleared, so a failed import leaves the current
            // list intact.
            var importResult = CsvPartListImporter.ImportFromFile(demoPath);
            if (importResult.Rows.Count == 0)
            {
                var errorDetail = importResult.Errors.Count > 0
                    ? string.Join(Environment.NewLine, importResult.Errors)
                    : "No valid part rows found.";
                if (showUiOnError)
                {
                    MessageBox.Show(errorDetail, "Load sample", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                if (setStatusMessage)
                {
                    ImportStatusMessage = errorDetail;
                    // Level 2 marks an error in the import banner; the import paths here use 1 for
                    // warnings and 0 for a clean result.
                    ImportStatusLevel = 2;
                    ImportStatusBannerText = "Sample cut list could not be loaded.";
                }
                return false;
            }

            Parts.Clear();
            // The material filter is cleared so that the newly loaded rows are not hidden by an
            // older filter.
            MaterialNameFilter = string.Empty;
            ApplyImportedRows(importResult.Rows);
            // The swap must run after ApplyImportedRows, because it acts on the rows already in
            // Parts.
            ApplyLengthFirstColumnSwapIfNeeded();
            if (setStatusMessage)
            {
                // The 48 × 96 sheet size is reset only when status reporting is on, together with
                // the status text.
                SheetWidth = 48;
                SheetHeight = 96;
                var status = $"Loaded sample: {importResult.Rows.Count} part line(s) — ~80% at 2.5\" wide + ~20% ~10×25\" panels (Hard Maple). Click Optimize.";
                if (importResult.SkippedRowCount > 0)
                    status += $" Skipped {importResult.SkippedRowCount} row(s).";
                ImportStatusMessage = status;
                ImportStatusLevel = 0;
                ImportStatusBannerText = string.Empty;
                StatusMessage = status;
            }
            return true;
        }

        /// <summary>
        /// When <see cref="InputLengthThenWidthForSheetParts"/> is true, swaps <b>Width</b> and <b>Height</b> on every part row.
        /// </summary>
        private void ApplyLengthFirstColumnSwapIfNeeded()
        {
            // The swap runs over every row in Parts, so calling it twice restores the original
            // orientation.
            if (!InputLengthThenWidthForSheetParts)
            {
                return;
            }

            foreach (var part in Parts)
            {
                var tmp = part.Width;
                part.Width = part.Height;
                part.Height = tmp;
            }
        }

        /// <summary>Loads the bundled sample parts and switches to the Parts tab; then click Optimize.</summary>
        [RelayCommand]
        private void LoadSamplePartsList()
        {
            // Errors are shown in a dialog and written to the status; the tab changes only when
            // the load succeeds.
            if (!TryLoadBundledDemoParts(showUiOnError: true, setStatusMessage: true))
            {
                return;
            }

            ActiveTabIndex = TabOptimization;
        }

        [RelayCommand]
        private void ImportFromCsv()
        {
            // The "All files" filter lets any extension through; the extension test below then
            // chooses between the JSON reader and the CSV importer.
            var dlg = new OpenFileDialog
            {
                Filter = "Cut lists (CSV, text, QuareTro JSON)|*.csv;*.txt;*.optiply.json;*.json|All files|*.*",
                Title = "Import parts list"
            };
            if (dlg.ShowDialog() != true)
            {
                return;
            }

            CsvPartListImportResult result;
            var isJsonFile = dlg.FileName.EndsWith(".json", StringComparison.OrdinalIgnoreCase);
            if (dlg.FileName.EndsWith(".json", StringComparison.OrdinalIgnoreCase))
            {
                result = ImportFromQuareTroJson(dlg.FileName);
            }
            else
            {
                result = CsvPartListImporter.ImportFromFile(dlg.FileName);
            }

            // With no usable rows, the current parts list and the saved path are left unchanged,
            // and the tip text depends on whether the file was JSON.
            if (result.Rows.Count == 0)
            {
                var details = result.Errors.Count > 0
                    ? string.Join(Environment.NewLine, result.Errors)
                    : "No valid part rows found.";
                MessageBox.Show(
                    $"{details}{Environment.NewLine}{Environment.NewLine}" +
                    (isJsonFile
                        ? "Tip: expected export format id 'optiply.sheetparts.v1' (DoorCut / QuareTro) with a non-empty sheetParts array."
                        : "Tip: click 'Import Help' for the exact Excel/CSV layout and examples."),
                    "Import Format Check",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning);
                ImportStatusMessage = details;
                ImportStatusLevel = 2;
                ImportStatusBannerText = isJsonFile
                    ? "Import failed: JSON format issue detected. Use a compatible JSON export (format id: optiply.sheetparts.v1)."
                    : "Import failed: format issue detected. Use Import Help for the expected CSV layout.";
                return;
            }

            ApplyImportedRows(result.Rows);
            // A JSON source clears the saved path, so the next Save goes through Save As and never
            // writes CSV over the JSON file.
            _currentPartsListPath = isJsonFile ? null : dlg.FileName;

            var importStatus = $"Loaded {result.Rows.Count} part line(s) from {Path.GetFileName(dlg.FileName)}.";
            if (result.SkippedRowCount > 0)
            {
                importStatus += $" Skipped {result.SkippedRowCount} row(s).";
            }
            if (result.Errors.Count > 0)
            {
                // At most eight error lines are added to the status and dialog, so a long error
                // list does not flood the message box.
                importStatus += Environment.NewLine + string.Join(Environment.NewLine, result.Errors.Take(8));
            }

            ImportStatusMessage = importStatus;
            MessageBox.Show(importStatus, "Import", MessageBoxButton.OK, MessageBoxImage.Information);

            // Skipped rows or any errors set warning level 1, even though some rows were imported.
            if (result.SkippedRowCount > 0 || result.Errors.Count > 0)
            {
                ImportStatusLevel = 1;
                ImportStatusBannerText = "Import completed with warnings. Check skipped rows/details in Last import.";
            }
            else
            {
                ImportStatusLevel = 0;
                ImportStatusBannerText = string.Empty;
            }

            ActiveTabIndex = TabOptimization; // Switch user to Parts tab
        }

        /// <summary>
        /// Converts a JSON export into the same result type the CSV importer returns; every failure
        /// is reported through Errors and never thrown, including exceptions caught below.
        /// </summary>
        private static CsvPartListImportResult ImportFromQuareTroJson(string filePath)
        {
            var result = new CsvPartListImportResult();
            if (!File.Exists(filePath))
            {
                result.Errors.Add("File not found.");
                return result;
            }

            try
            {
                var json = File.ReadAllText(filePath);
                var payload = JsonSerializer.Deserialize<QuareTroJsonImportPayload>(
                    json,
                    new JsonSerializerOptions { PropertyNameCaseInsensitive = true });

                if (payload == null)
                {
                    result.Errors.Add("JSON file is empty or invalid.");
                    return result;
                }

                // Only the "optiply.sheetparts.v1" format id is accepted, compared without regard
                // to case.
                if (!string.Equals(payload.Format, "optiply.sheetparts.v1", StringComparison.OrdinalIgnoreCase))
                {
                    result.Errors.Add($"Unsupported JSON format '{payload.Format ?? "(missing)"}'.");
                    result.Errors.Add("Expected format: optiply.sheetparts.v1");
                    return result;
                }

                if (payload.SheetParts == null || payload.SheetParts.Count == 0)
                {
                    result.Errors.Add("No sheetParts entries found in JSON file.");
                    return result;
                }

                // Values are treated as millimetres when the unit is blank or "mm"; any other unit
                // string keeps the numbers as they are.
                var isMetric = string.IsNullOrWhiteSpace(payload.ExportUnit) || 
                               string.Equals(payload.ExportUnit, "mm", StringComparison.OrdinalIgnoreCase);
                
                var rows = new List<CsvImportPartRow>();
                for (var i = 0; i < payload.SheetParts.Count; i++)
                {
                    var p = payload.SheetParts[i];
                    var width = p.WidthMm;
                    var length = p.LengthMm;
                    if (width <= 0 || length <= 0)
                    {
                        result.SkippedRowCount++;
                        // Every invalid row is counted as skipped, but row messages stop once
                        // Errors holds 12 entries.
                        if (result.Errors.Count < 12)
                        {
                            result.Errors.Add($"Row {i + 1}: invalid width or length.");
                        }
                        continue;
                    }

                    if (isMetric)
                    {
                        // Example: 609.6 mm wide by 2438.4 mm long becomes 24 × 96 inches.
                        width /= 25.4;
                        length /= 25.4;
                    }

                    // Length maps to Height, matching the Width/Length pair in the saved CSV.
                    rows.Add(new CsvImportPartRow
                    {
                        Name = string.IsNullOrWhiteSpace(p.PartName) ? $"Part {rows.Count + 1}" : p.PartName!.Trim(),
                        Width = width,
                        Height = length,
                        Quantity = p.Quantity > 0 ? p.Quantity : 1,
                        MaterialSpecies = p.Material?.Trim() ?? string.Empty,
                        HasVisibleGrain = p.Note?.IndexOf("grain", StringComparison.OrdinalIgnoreCase) >= 0
                    });
                }

                // The rows pass through the CSV importer's consolidation, so JSON and CSV imports
                // end in the same row shape.
                foreach (var row in CsvPartListImporter.ConsolidateRows(rows))
                {
                    result.Rows.Add(row);
                }
            }
            catch (Exception ex)
            {
                result.Errors.Add(ex.Message);
            }

            return result;
        }

        [RelayCommand]
        private void SavePartsList()
        {
            // The remembered path is reused only for .csv or .txt files; a missing path or any
            // other extension opens Save As.
            if (string.IsNullOrWhiteSpace(_currentPartsListPath) ||
                (!_currentPartsListPath.EndsWith(".csv", StringComparison.OrdinalIgnoreCase) &&
                 !_currentPartsListPath.EndsWith(".txt", StringComparison.OrdinalIgnoreCase)))
            {
                SavePartsListAs();
                return;
            }
            WritePartsListCsv(_currentPartsListPath!);
        }

        [RelayCommand]
        private void SavePartsListAs()
        {
            var dlg = new SaveFileDialog
            {
                Title = "Save parts list",
                Filter = "CSV parts list|*.csv|Text file|*.txt",
                DefaultExt = ".csv",
                FileName = string.IsNullOrWhiteSpace(_currentPartsListPath)
                    ? "parts-list.csv"
                    : Path.GetFileNameWithoutExtension(_currentPartsListPath) + ".csv"
            };
            if (dlg.ShowDialog() != true)
                return;
            // The remembered path changes only after the write succeeds, so a failed save keeps
            // the old target.
            if (WritePartsListCsv(dlg.FileName))
                _currentPartsListPath = dlg.FileName;
        }

        private bool WritePartsListCsv(string path)
        {
            // Null rows and rows with no name and no positive dimension are left out, so blank
            // grid lines are not saved.
            var rows = Parts.Where(p => p != null &&
                (!string.IsNullOrWhiteSpace(p.Name) || p.Width > 0 || p.Height > 0)).ToList();
            if (rows.Count == 0)
            {
                MessageBox.Show("There are no parts to save. Add rows in the grid first.",
                    "Save parts list", MessageBoxButton.OK, MessageBoxImage.Information);
                return false;
            }

            var sb = new System.Text.StringBuilder();
            // The Length column holds each part's Height, matching the importer's Width/Length
            // pairing.
            sb.AppendLine("Name,Width,Length,Quantity,Material");
            foreach (var p in rows)
            {
                sb.Append(EscapeCsv(p.Name));
                sb.Append(',');
                // Invariant culture writes '.' as the decimal mark, which keeps numbers from
                // splitting across commas.
                sb.Append(p.Width.ToString(System.Globalization.CultureInfo.InvariantCulture));
                sb.Append(',');
                sb.Append(p.Height.ToString(System.Globalization.CultureInfo.InvariantCulture));
                sb.Append(',');
                sb.Append(p.Quantity);
                sb.Append(',');
                sb.Append(EscapeCsv(p.Material ?? string.Empty));
                sb.AppendLine();
            }

            try
            {
                // UTF-8 is written without a byte-order mark; write errors are shown in a dialog
                // and return false, leaving the status unchanged.
                File.WriteAllText(path, sb.ToString(), new System.Text.UTF8Encoding(false));
                ImportStatusMessage = "Saved " + Path.GetFileName(path) + ".";
                StatusMessage = "Saved parts list: " + Path.GetFileName(path);
                return true;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Save parts list", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }
        }

        /// <summary>
        /// Quotes a field only when it contains a comma, quote or line break, and doubles any
        /// embedded quotes; Shelf, "A" becomes "Shelf, ""A""".
        /// </summary>
        private static string EscapeCsv(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return string.Empty;
            }
            if (value.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0)
            {
                return value;
            }
            return "\"" + value.Replace("\"", "\"\"") + "\"";
        }

        [RelayCommand]
        private void OpenImportGuide()
        {
            InfoDialog.Show(
                Application.Current?.MainWindow,
                "Import Help",
                TypicalUserImportHelp);
        }

        [RelayCommand]
        private void OpenSolidWoodSettings()
        {
            ActiveTabIndex = TabSettings;
            StatusMessage = "Solid Wood settings are in Settings -> Solid wood rough-stock allowances.";
        }

        /// <summary>
        /// A sheet result with sheets takes precedence over a solid result; null means neither run
        /// has produced anything to report.
        /// </summary>
        private (PackingResult result, bool isSolid, string defaultFileName, string dialogTitle)? PickLatestResultForReport()
        {
            if (_lastOptimizationResult?.Sheets?.Count > 0)
                return (_lastOptimizationResult, false, $"QuareTro-Sheet-Report-{DateTime.Now:yyyyMMdd-HHmm}.txt", "Sheet Report");
            if (_lastSolidOptimizationResult?.Brackets?.Count > 0)
                return (_lastSolidOptimizationResult, true, $"QuareTro-Solid-Report-{DateTime.Now:yyyyMMdd-HHmm}.txt", "Solid Wood Report");
            return null;
        }

        [RelayCommand]
        private void ExportSheetReport()
        {
            var pick = PickLatestResultForReport();
            if (pick == null)
            {
                MessageBox.Show(
                    "Run an optimization first to generate a report. Sheet Optimize produces a per-sheet parts list; Optimize Solid Wood produces a per-bracket / per-board parts list.",
                    "Report", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            var (result, isSolid, defaultFileName, dialogTitle) = pick.Value;
            var dialog = new SaveFileDialog
            {
                Title = $"Save {dialogTitle}",
                Filter = "Text report (*.txt)|*.txt|All files (*.*)|*.*",
                FileName = defaultFileName
            };
            if (dialog.ShowDialog() != true) return;

            // The report text is built only after the user confirms a target, and the builder is
            // chosen from the picked result type.
            var text = isSolid ? BuildSolidReport(result) : BuildSheetReport(result);
            try
            {
                File.WriteAllText(dialog.FileName, text);
            }
            catch (Exception ex)
            {
                // On a write failure the error is shown and the success dialog is skipped.
                MessageBox.Show(ex.Message, dialogTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            MessageBox.Show($"{dialogTitle} saved:\n{dialog.FileName}", dialogTitle, MessageBoxButton.OK, MessageBoxImage.Information);
        }
    }
}
