using System.Collections.Generic;
using System.Diagnostics;
using System.Dynamic;
using System.IO;
using System.IO.Packaging;
using System.Linq;
using System.Printing;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using QuareTro.Models;

namespace QuareTro.Wpf.ViewModels;

public partial class MainViewModel : ObservableObject
{
    private static readonly SolidColorBrush CoverageFloorFullBrush = CreateFrozenBrush(95, 129, 186);
    private static readonly SolidColorBrush CoverageFloorCutBrush = CreateFrozenBrush(206, 157, 84);

    private bool IsSelected(RouterBit b) => b.Id == SelectedRouterBitId;

    private bool IsSelectedRouterBit(RouterBit b) => b.Id == SelectedRouterBitId;

    /// <summary>
    /// Sheet goods carry no board-foot cost, which is always 0. Kerf defaults to 0.125 in and edge
    /// trim to 0.25 in.
    /// </summary>
    internal static MaterialOptionRow CreateSheetMaterialOption(
        string name,
        string category,
        double thick,
        double sw,
        double sh,
        double kerf = 0.125,
        double trim = 0.25) =>
        new MaterialOptionRow
        {
            DisplayName = name,
            Category = category,
            CostPerBdFt = 0d,
            ThicknessInches = thick,
            SheetWidth = sw,
            SheetHeight = sh,
            KerfInches = kerf,
            EdgeTrimInches = trim
        };

    /// <summary>
    /// Solid stock leaves sheet size and edge trim unset.
    /// </summary>
    internal static MaterialOptionRow CreateSolidMaterialOption(
        string name,
        string category,
        double cost,
        double thick = 1d,
        double kerf = 0.125) =>
        new MaterialOptionRow
        {
            DisplayName = name,
            Category = category,
            CostPerBdFt = cost,
            ThicknessInches = thick,
            KerfInches = kerf
        };

    /// <summary>
    /// Adds three rows, or four when cost8 is given. For "Oak" at 8 and cost8 10: "Oak" 1 in, "Oak
    /// 5/4" 1.25 in, "Oak 6/4" 1.5 in at 8, and "Oak 8/4" 2 in at 10.
    /// </summary>
    private static void AddSolidWoodThicknesses(
        List<MaterialOptionRow> solids,
        string name,
        string category,
        double costBdFt,
        double? cost8 = null)
    {
        solids.Add(CreateSolidMaterialOption(name, category, costBdFt, 1d, 0.125));
        solids.Add(CreateSolidMaterialOption(name + " 5/4", category, costBdFt, 1.25, 0.125));
        solids.Add(CreateSolidMaterialOption(name + " 6/4", category, costBdFt, 1.5, 0.125));
        if (cost8.HasValue)
        {
            solids.Add(CreateSolidMaterialOption(name + " 8/4", category, cost8.Value, 2d, 0.125));
        }
    }

    /// <summary>
    /// Absolute tolerance of 1e-6, so 0.1 + 0.2 matches 0.3. It is suited to inch-scale values, not
    /// very large ones.
    /// </summary>
    internal static bool NearlyEqual(double a, double b) => Math.Abs(a - b) < 1e-06;

    /// <summary>
    /// Writes the dragged Rect B size and offset into the fields and saves them.
    /// </summary>
    [RelayCommand]
    private void FinalizeCombinedRoomDrag()
    {
        if (!_hasPendingCombinedRoomDrag)
            return;

        // The pending values are read before the first field is set, because every field change
        // clears the pending drag.
        var (length, width, offsetX, offsetY) = (_pendingSecondRectLengthFeet, _pendingSecondRectWidthFeet,
            _pendingSecondRectOffsetXFeet, _pendingSecondRectOffsetYFeet);
        _hasPendingCombinedRoomDrag = false;
        CoverageSecondRectLengthFeet = length;
        CoverageSecondRectWidthFeet = width;
        CoverageSecondRectOffsetXFeet = offsetX;
        CoverageSecondRectOffsetYFeet = offsetY;
        NotifyCoveragePlannerChanged();
    }

    /// <summary>
    /// Drops a pending drag, so the preview returns to the Rect B fields.
    /// </summary>
    [RelayCommand]
    private void ResetCombinedRoomDrag()
    {
        _hasPendingCombinedRoomDrag = false;
        NotifyCoveragePlannerChanged();
    }

    /// <summary>
    /// A scope shortcut fills the "name contains" filter; no scope (All parts) clears it.
    /// </summary>
    [RelayCommand]
    private void SelectMaterialScope(string? scope)
    {
        MaterialNameFilter = scope?.Trim() ?? string.Empty;
    }

    /// <summary>
    /// Sets the material on every part the filter matches. A sheet row also sets the job's sheet
    /// size, a solid row the nominal thickness when its Thick is above zero. Optimize is not run.
    /// </summary>
    [RelayCommand]
    private void ApplyMaterial(MaterialOptionRow? option)
    {
        if (option is null)
            return;

        var matched = Parts.Where(p => PartMatchesScope(p, MaterialNameFilter)).ToList();
        if (matched.Count == 0)
        {
            StatusMessage = $"No parts matched '{MaterialNameFilter}'. Check the spelling or try a shorter word.";
            return;
        }

        foreach (var row in matched)
            row.Material = option.DisplayName;

        var status = $"Applied '{option.DisplayName}' to {matched.Count} part(s).";
        if (IsSolidWoodLibraryMaterial(option))
        {
            if (option.ThicknessInches > 0)
            {
                SolidNominalThicknessInches = option.ThicknessInches;
                status += $" Nominal thickness set to {FormatDimension(option.ThicknessInches)}.";
            }
        }
        else if (option.IsSheetGood)
        {
            SheetWidth = option.SheetWidth;
            SheetHeight = option.SheetHeight;
            status += $" Sheet size set to {FormatSheetPartCutSizeLabel(option.SheetWidth, option.SheetHeight)}.";
        }

        StatusMessage = status;
        OnPropertyChanged(nameof(MaterialScopeMatchSummary));
    }

    [RelayCommand]
    private void AddSheetStockMaterial() =>
        AddUserMaterial(CreateSheetMaterialOption(NextUserMaterialName("Custom sheet"), "Sheet Stock", 0.75, 48, 96));

    [RelayCommand]
    private void AddSolidWoodMaterial() =>
        AddUserMaterial(CreateSolidMaterialOption(NextUserMaterialName("Custom solid"), "Solid Hardwood", 0));

    /// <summary>
    /// Names are the library's key when the costs file is read back, so each new row gets a name
    /// of its own.
    /// </summary>
    private string NextUserMaterialName(string prefix)
    {
        var n = 1;
        while (MaterialLibrary.Any(m => string.Equals(m.DisplayName, $"{prefix} {n}", StringComparison.OrdinalIgnoreCase)))
            n++;
        return $"{prefix} {n}";
    }

    private void AddUserMaterial(MaterialOptionRow row)
    {
        row.IsUserAdded = true;
        InsertMaterialRow(row);
        SaveMaterialCosts();
        StatusMessage = $"Added '{row.DisplayName}' to the Material Library. Edit its name, size and cost in the list.";
    }

    /// <summary>
    /// Only rows the user added can be removed; the built-in library stays.
    /// </summary>
    [RelayCommand]
    private void RemoveMaterial(MaterialOptionRow? option)
    {
        // A null option is ignored.
        if (option is null)
            return;

        if (!option.IsUserAdded)
        {
            StatusMessage = $"'{option.DisplayName}' is a built-in material and can't be removed.";
            return;
        }

        option.PropertyChanged -= OnMaterialOptionPropertyChanged;
        MaterialLibrary.Remove(option);
        SaveMaterialCosts();
        StatusMessage = $"Removed '{option.DisplayName}' from the Material Library.";
    }

    [RelayCommand]
    private void AddCustomRouterBit()
    {
        var bit = new RouterBit { Name = "Custom bit", DiameterInches = 0.25, IsUserAdded = true };
        RouterBits.Add(bit);
        SelectedRouterBitId = bit.Id;
        SaveUiPreferences();
    }

    /// <summary>
    /// Removes the selected bit when the user added it, then selects the catalog default.
    /// </summary>
    [RelayCommand]
    private void RemoveSelectedRouterBit()
    {
        var bit = RouterBits.FirstOrDefault(IsSelectedRouterBit);
        if (bit is null || !bit.IsUserAdded)
        {
            StatusMessage = "Only router bits you added can be removed.";
            return;
        }

        RouterBits.Remove(bit);
        SelectedRouterBitId = QuareTro.Services.RouterBitCatalog.DefaultBitId;
        SaveUiPreferences();
    }

    [RelayCommand]
    private void ShowMasterHelp()
    {
        var win = new HelpWindow();
        QuareTro.Wpf.Services.WpfDialogOwner.ApplyTo(win, Application.Current?.MainWindow);
        win.ShowDialog();
    }

    /// <summary>
    /// Runs the sheet optimizer in the selected workflow: rip-first columns, strict guillotine
    /// (each compared with the other), or CNC nesting with the router-bit spacing. The result
    /// fills the summary labels and the Layout tab.
    /// </summary>
    [RelayCommand(CanExecute = nameof(CanExecuteOptimization))]
    private async Task RunOptimizationAsync()
    {
        try
        {
            ValidateMaterialAssignments(solidRun: false);
            var parts = BuildPartsFromGrid();
            if (parts.Count == 0)
            {
                throw new InvalidOperationException("Add at least one valid part row before running optimization.");
            }

            IsSheetOptimizationBusy = true;
            var workflow = EffectiveSheetCutWorkflow(SheetCutWorkflow);
            StatusMessage = $"Running sheet optimization ({ShortSheetWorkflowCaption(workflow)})…";
            var config = new CutStrategyConfig
            {
                Strategy = CuttingStrategy.CncNesting,
                AllowPartRotation = AllowRotation,
                KerfWidth = EffectiveSheetKerf,
                EdgeTrim = EdgeTrim,
                TrimLeft = EdgeTrim,
                TrimRight = EdgeTrim,
                TrimTop = EdgeTrim,
                TrimBottom = EdgeTrim,
                MaterialHasGrain = MaterialHasGrain,
                MatchGrainDirection = MatchGrainDirection,
                SheetWidth = SheetWidth,
                SheetHeight = SheetHeight
            };

            // The run gets cloned parts, as the solid run does, so grid edits cannot reach it.
            var runSnap = parts.ConvertAll(p => p.Clone());
            var result = await Task.Run(() => workflow switch
            {
                SheetCutWorkflow.StrictClearRipAndCrosscutPerSheet =>
                    RunSheetOptimizationWithStrictSheetGuard(runSnap, BuildStrictShopConfig(config)),
                SheetCutWorkflow.CncNestCabinetParts => RunSheetOptimizationGrouped(runSnap, config),
                _ => RunSheetOptimizationWithRipFirstFallback(runSnap, BuildRipFirstShopConfig(config))
            }).ConfigureAwait(true);

            result.AppliedStrictSheetGuard = workflow == SheetCutWorkflow.StrictClearRipAndCrosscutPerSheet;
            _lastOptimizeAppliedStrictSheetGuard = result.AppliedStrictSheetGuard;
            _lastSheetLayoutWorkflow = workflow;
            switch (workflow)
            {
                case SheetCutWorkflow.StrictClearRipAndCrosscutPerSheet:
                    _lastYieldStrict = result.Yield;
                    _lastSheetsStrict = result.Sheets.Count;
                    break;
                case SheetCutWorkflow.CncNestCabinetParts:
                    _lastYieldCnc = result.Yield;
                    _lastSheetsCnc = result.Sheets.Count;
                    break;
                default:
                    _lastYieldRipFirstShop = result.Yield;
                    _lastSheetsRipFirstShop = result.Sheets.Count;
                    break;
            }

            var placed = result.Sheets.Sum(s => s.PlacedParts.Count);
            StrategyLabel = $"Strategy: {result.StrategyName}";
            SheetsLabel = $"Sheets used: {result.Sheets.Count}";
            PlacedLabel = $"Placed parts: {placed}";
            YieldLabel = result.Sheets.Count > 0 ? $"Yield: {result.Yield:P2}" : "Yield: -";
            MaterialCostLabel = "Material est: -";

            var (normal, rotated, unknown) = AuditPlacedPartOrientation(runSnap, result);
            var message = new StringBuilder();
            message.AppendLine($"{ShortSheetWorkflowCaption(workflow)}: {result.Sheets.Count} sheet(s), {placed} part(s) placed, yield {result.Yield:P1}.");
            message.AppendLine($"Orientation: {normal} as entered, {rotated} rotated" + (unknown > 0 ? $", {unknown} unmatched." : "."));
            AppendUnplacedParts(message, result.UnplacedParts);

            StatusMessage = message.ToString();
            _lastOptimizationResult = result;
            _lastSolidOptimizationResult = null;
            BuildSheetLayouts(result);
            RefreshPartLabelPrintAvailability();
            ActiveTabIndex = TabLayout;
            RefreshLayoutTabSheetOutcomeLabels();
            if (!_firstSuccessCheckpointShown && !ShowGuidedDemo)
            {
                _firstSuccessCheckpointShown = true;
                ShowFirstSuccessCheckpoint = true;
            }
        }
        catch (Exception ex)
        {
            StrategyLabel = "Strategy: Error";
            SheetsLabel = "Sheets used: -";
            PlacedLabel = "Placed parts: -";
            YieldLabel = "Yield: -";
            MaterialCostLabel = "Material est: -";
            StatusMessage = "Sheet optimization failed: " + ex.Message;
            ShowOptimizationBlockedDialog(ex, solidRun: false);
        }
        finally
        {
            IsSheetOptimizationBusy = false;
        }
    }

    [RelayCommand]
    private void ExitApplication()
    {
        // Closing the main window lets its normal close handling run; Shutdown is used only when
        // there is no main window.
        if (System.Windows.Application.Current.MainWindow is System.Windows.Window mainWindow)
        {
            mainWindow.Close();
            return;
        }

        System.Windows.Application.Current.Shutdown();
    }

    /// <summary>
    /// Seeds the material library (with the saved costs and user rows) and the router bits, loads
    /// the saved preferences, then the licence and workflow banners and the bundled sample list.
    /// </summary>
    public MainViewModel()
    {
        // Seed rows are added already sorted and subscribed only after the saved costs are
        // applied, so loading does not write the costs file once per value.
        var seeds = BuildSeedMaterials();
        Array.Sort(seeds, CompareMaterialRows);
        foreach (var row in seeds)
            MaterialLibrary.Add(row);
        LoadMaterialCosts();
        MergeMissingSeedMaterials();
        AttachMaterialCostHandlers();

        foreach (var bit in QuareTro.Services.RouterBitCatalog.CreateDefaults())
            RouterBits.Add(bit);
        LoadUiPreferences();

        RefreshLicenseBanner();
        TryLoadBundledDemoParts(showUiOnError: false, setStatusMessage: false);
        RefreshSheetCutWorkflowGuidance();
    }

    private sealed partial class UiPreferences
    {
        public int SheetGrainEdgeIndex { get; set; }

        public bool UseMetricDisplay { get; set; }

        /// <summary>
        /// Null when not stored; LoadUiPreferences then derives the mode from UseMetricDisplay.
        /// </summary>
        public int? DimensionDisplayMode { get; set; }

        public bool QuickStartDismissed { get; set; }

        public int MixedSpeciesSolidRunMode { get; set; }

        public double CoverageUnitCost { get; set; }

        public int CoverageDirectionIndex { get; set; }
    }
}
