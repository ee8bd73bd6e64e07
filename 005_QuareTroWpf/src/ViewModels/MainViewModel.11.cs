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

    [RelayCommand]
    private void FinalizeCombinedRoomDrag() => SaveCombinedRoomLayoutPreferences();

    [RelayCommand]
    private void ResetCombinedRoomDrag()
    {
        // The session id is bumped before the reset, and preferences are saved last so they hold
        // the reset layout.
        CombinedRoomDragSessionId++;
        ResetCombinedRoomLayoutAtWorldOrigin();
        SaveCombinedRoomLayoutPreferences();
    }

    [RelayCommand]
    private void SelectMaterialScope(string? scope)
    {
        // A null or empty scope changes nothing and does not rebuild the list.
        if (string.IsNullOrEmpty(scope))
        {
            return;
        }

        MaterialScope = MaterialScopeLabels.ParseOrDefault(scope);
        PopulateMaterials();
    }

    [RelayCommand]
    private void ApplyMaterial(MaterialOptionRow? option) => ApplyMaterialOption(option);

    [RelayCommand]
    private void AddSheetStockMaterial() => AddCustomSheetStockMaterial();

    [RelayCommand]
    private void AddSolidWoodMaterial() => AddCustomSolidWoodMaterial();

    [RelayCommand]
    private void RemoveMaterial(MaterialOptionRow? option)
    {
        // A null option is ignored.
        if (option is not null)
        {
            RemoveCustomMaterialLine(option);
        }
    }

    [RelayCommand]
    private void AddCustomRouterBit() => AddCustomRouterBitToCatalog();

    [RelayCommand]
    private void RemoveSelectedRouterBit() => RemoveCustomRouterBit();

    [RelayCommand]
    private void ShowMasterHelp()
    {
        ScrollWorkspaceToSection("Overview");
        RefreshMasterHelpMarkdown();
    }

    [RelayCommand(CanExecute = nameof(CanExecuteOptimization))]
    private async Task RunOptimizationAsync()
    {
        // A blank-parts alert stops the run before the router bit or parts are saved.
        if (!string.IsNullOrEmpty(BlankPartsAlert))
        {
            StatusMessage = BlankPartsAlert;
            return;
        }

        // Invoke is synchronous, so the router bit from the UI is applied before parts are saved
        // and the request is built; without an Application nothing is applied.
        Application.Current?.Dispatcher.Invoke(ApplyRouterBitFromUi);
        SaveBoardParts();

        // Validation runs on the parts just saved, including board dimensions.
        if (!ValidateBoardPartsForOptimization(includeBoardDimensions: true))
        {
            return;
        }

        IsBusy = true;
        ShowPartsFullscreen = false;
        LayoutZoom = 1.0;
        StatusMessage = AppText.T("StatusComputing");

        try
        {
            var request = BuildRequest(includeBoardDimensions: true);
            // The optimizer runs on the thread pool so the window stays responsive; ApplyResult
            // runs after the await on the calling context.
            var result = await Task.Run(() => BoardOptimizer.Optimize(request));
            ApplyResult(result);
        }
        catch (Exception ex)
        {
            // The dialog includes the full exception text, the status line only its message.
            StatusMessage = AppText.T("StatusOptimizationFailed", ex.Message);
            MessageBox.Show(
                AppText.T("DialogOptimizationMessage", ex.Message, ex.ToString()),
                AppText.T("DialogOptimizationTitle"),
                MessageBoxButton.OK,
                MessageBoxImage.Error);
        }
        finally
        {
            // Busy state is cleared whether the run succeeded or threw.
            IsBusy = false;
            OptimizeVerbButtonBrush = null;
            PartRows.Clear();
            RecentSheetMixRows.Clear();
            RecentSheetMixOptions.Clear();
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

    public MainViewModel()
    {
        GuidedDemoState = GuidedDemoInterop.LoadState();
        var prefs = LoadUiPreferences();
        GetBundledTourGuideJson();
        GetBundledTourWalkthroughJson();
        GetBundledSheetGuideJson();
        GetBundledCncGuideJson();
        SelectedSnapshotTarget = _snapshotTargets[0];
        SelectedSheetGrainEdge = prefs.SheetGrainEdgeIndex;
        UseMetricDisplay = prefs.UseMetricDisplay;
        // With no stored display mode it follows the metric flag: 1 for metric, 0 otherwise.
        DimensionDisplayMode = prefs.DimensionDisplayMode ?? (prefs.UseMetricDisplay ? 1 : 0);
        IsQuickStartDismissed = prefs.QuickStartDismissed;
        // Out-of-range stored values are clamped, so 5 becomes 2 and -1 becomes 0.
        MixedSpeciesSolidRunMode = Math.Clamp(prefs.MixedSpeciesSolidRunMode, 0, 2);
        // A negative stored unit cost becomes 0.
        CoverageUnitCost = Math.Max(0d, prefs.CoverageUnitCost);
        SelectedCoverageCuttingDirectionIndex = Math.Clamp(prefs.CoverageDirectionIndex, 0, 2);
        RebuildQuickStartCards();
        UpdateLayoutLegendColors();
        HookCombinedRoomHipsPropertyChanges();
        RebuildTableSawPresetViewModels();
        RebuildSlidingSawPresetViewModels();
        RebuildSmallCirclePresetViewModels();
        RefreshMasterHelpMarkdown();
        LoadRouterBitCatalog();
        LoadSheetStockCatalog();
        PopulateMaterials();
        PopulateSolidWoodData();
        InitializeSolidWoodMixedControls();
        LoadSamplePartsList();
        LoadableUnzipOptions = CreateDefaultLoadableUnzipOptions();
        // The router bit and sheet stock are applied only after the catalogs and sample parts are
        // loaded.
        ApplyRouterBitFromUi();
        ApplySheetStock();
        // Coverage products load without a reset, then the plan is recalculated once from them.
        LoadCoverageProductsWithoutReset();
        RecalculateCoveragePlan();
        AppendSavedSheetsUsingAction = new RelayCommand(AppendSavedSheetsUsing);
        AppendSavedSheetsRemovingAction = new RelayCommand(AppendSavedSheetsRemoving);
        EnsureHelpCopyLoaded();
    }

    private sealed partial class UiPreferences
    {
        public int SheetGrainEdgeIndex { get; set; }

        public bool UseMetricDisplay { get; set; }

        /// <summary>
        /// Null when not stored; the constructor then derives the mode from UseMetricDisplay.
        /// </summary>
        public int? DimensionDisplayMode { get; set; }

        public bool QuickStartDismissed { get; set; }

        public int MixedSpeciesSolidRunMode { get; set; }

        public double CoverageUnitCost { get; set; }

        public int CoverageDirectionIndex { get; set; }
    }
}
