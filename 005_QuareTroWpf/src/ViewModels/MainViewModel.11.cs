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
using QuareTro.Optimizer;
using QuareTro.Rendering;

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
    private void ResetLayoutZoom() => LayoutZoom = 1.0;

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

    [RelayCommand]
    private void OpenSmallSawConfig() => OpenUrl(MachineDocLinks.SmallSawConfig);

    [RelayCommand]
    private void OpenTableSawConfig() => OpenUrl(MachineDocLinks.TableSawConfig);

    [RelayCommand]
    private void OpenSlidingSawConfig() => OpenUrl(MachineDocLinks.SlidingSawConfig);

    [RelayCommand]
    private void OpenLicenseActivation() => OpenUrl(MachineDocLinks.LicenseActivation);

    [RelayCommand]
    private void ShowMaterialScopeHelp()
    {
        // Help commands select the settings tab first, then scroll, then refresh the help text.
        NavigateSettingsTab("Materials & costs");
        ScrollWorkspaceToSection("Settings");
        RefreshMasterHelpMarkdown();
    }

    [RelayCommand]
    private void ShowSheetCutWorkflowHelp()
    {
        NavigateSettingsTab("Sheet optimizer");
        ScrollWorkspaceToSection("Workspace");
        RefreshMasterHelpMarkdown();
    }

    [RelayCommand]
    private void ShowCncNestHelp()
    {
        NavigateSettingsTab("CNC — nest design");
        ScrollWorkspaceToSection("Settings");
        RefreshMasterHelpMarkdown();
    }

    [RelayCommand]
    private void ShowCoveragePlannerHelp()
    {
        NavigateSettingsTab("Coverage planner");
        ScrollWorkspaceToSection("Settings");
        RefreshMasterHelpMarkdown();
    }

    [RelayCommand]
    private void ShowRouterBitHelp()
    {
        NavigateSettingsTab("Router bits");
        ScrollWorkspaceToSection("Settings");
        RefreshMasterHelpMarkdown();
    }

    [RelayCommand]
    private void ShowSheetSizeOrientationHelp()
    {
        NavigateSettingsTab("Sheet size");
        ScrollWorkspaceToSection("Settings");
        RefreshMasterHelpMarkdown();
    }

    [RelayCommand]
    private void ShowEdgeTrimHelp()
    {
        NavigateSettingsTab("Optimizer knobs");
        ScrollWorkspaceToSection("Settings");
        RefreshMasterHelpMarkdown();
    }

    [RelayCommand]
    private void SaveSolidWoodSettings()
    {
        ApplySolidWoodSettings();
        StatusMessage = $"{BuildInfo.ProductName} - solid wood settings saved and applied.";
    }

    [RelayCommand]
    private void ShowPanelModeHelp()
    {
        ScrollWorkspaceToSection("Workspace");
        RefreshMasterHelpMarkdown();
    }

    [RelayCommand]
    private void TogglePanelMode() =>
        SetWorkspacePanelMode(WorkspacePanelMode.Panel == WorkspacePanelMode.Flyout
            ? WorkspacePanelMode.Sticky
            : WorkspacePanelMode.Flyout);

    [RelayCommand]
    private void QuickStartBack()
    {
        // The guided demo gets the key first; the quick start moves only when the demo did not
        // handle it.
        if (!HandleGuidedDemoKeyboard(isNext: false))
        {
            GoQuickStartBack();
        }
    }

    [RelayCommand]
    private void QuickStartNext()
    {
        if (!HandleGuidedDemoKeyboard(isNext: true))
        {
            GoQuickStartNext();
        }
    }

    [RelayCommand]
    private void RestartQuickStart()
    {
        // Persisted demo state is reloaded before the cards are rebuilt, so the cards reflect it.
        GuidedDemoState = GuidedDemoInterop.LoadState();
        ShowQuickStartOverlay = true;
        RebuildQuickStartCards();
    }

    [RelayCommand]
    private void ChooseQuickStartTour() => GoQuickStartCardById("quick-start-tour");

    [RelayCommand]
    private void ChooseQuickStartSheet() => GoQuickStartCardById("quick-start-sheet");

    [RelayCommand]
    private void ChooseQuickStartSolid() => GoQuickStartCardById("quick-start-solid");

    [RelayCommand]
    private void ChangeQuickStartPath()
    {
        // keepDismissed false clears the dismissal; the step index goes back to 0 only after the
        // cards are rebuilt.
        GuidedDemoState = GuidedDemoInterop.ResetState(keepDismissed: false);
        RebuildQuickStartCards();
        QuickStartStepIndex = 0;
    }

    [RelayCommand]
    private void StartGuidedDemo()
    {
        // With no demo steps nothing starts; the materials fullscreen closes and the status
        // explains why.
        if (GuidedDemoStepCount <= 0)
        {
            ShowMaterialsFullscreen = false;
            StatusMessage = AppText.T("GuidedDemoUnavailable");
            return;
        }

        // Starts active at step 0, with the overlay hidden before the step is applied.
        GuidedDemoState = new GuidedDemoInteropState(true, 0);
        ShowQuickStartOverlay = false;
        ApplyGuidedDemoStep();
    }

    [RelayCommand]
    private void GuidedDemoBack()
    {
        // Falls back to the persisted state when none is held in memory.
        var state = GuidedDemoState ?? GuidedDemoInterop.LoadState();
        // Going back from the first step returns to the quick-start overlay instead of moving to
        // step -1.
        if (state.StepIndex <= 0)
        {
            ShowQuickStartOverlay = true;
            RebuildQuickStartCards();
            return;
        }

        GuidedDemoState = GuidedDemoInterop.SetStep(state.StepIndex - 1);
        ApplyGuidedDemoStep();
    }

    [RelayCommand]
    private void GuidedDemoNext()
    {
        var state = GuidedDemoState ?? GuidedDemoInterop.LoadState();
        var nextIndex = state.StepIndex + 1;
        if (nextIndex >= GuidedDemoStepCount)
        {
            // Read from the old state before GuidedDemoState is replaced; a negative index means
            // the variant has no message step.
            var firstMessageStepIndex = GuidedDemoInterop.FirstMessageStepIndex(state.VariantId);
            GuidedDemoState = GuidedDemoInterop.AdvanceAddStep(state, GuidedDemoAddStepCount());
            // The checkpoint appears only when the user finishes without having reached the first
            // message step; state still holds the step index from before the advance.
            if (firstMessageStepIndex >= 0
                && state.StepIndex < firstMessageStepIndex
                && GuidedDemoMessagesMayBeShown())
            {
                FirstSuccessCheckpointVisible = true;
            }

            // An explicit finish card wins over the one in the new state; a missing card or empty
            // section falls back to "Workspace".
            if ((GuidedDemoFinishCard ?? GuidedDemoState.Finish) is { } finish
                && !string.IsNullOrEmpty(finish.WorkspaceSection))
            {
                ScrollWorkspaceToSection(finish.WorkspaceSection);
            }
            else
            {
                ScrollWorkspaceToSection("Workspace");
            }

            if (GuidedDemoPartsAddMode)
            {
                // Demand lines with a quantity of zero or less are not added.
                foreach (var part in GuidedDemoDemandPartsForAdd().Where(p => p.Quantity > 0))
                {
                    AddBoardPartFromTourDemand(part);
                }
            }

            ShowMaterialsFullscreen = false;
            return;
        }

        GuidedDemoState = GuidedDemoInterop.SetStep(nextIndex);
        ApplyGuidedDemoStep();
    }

    [RelayCommand]
    private void DismissGuidedDemo() => CloseMaterialsFullscreen();

    [RelayCommand]
    private void DismissFirstSuccessCheckpoint() => FirstSuccessCheckpointVisible = false;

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

    [RelayCommand(CanExecute = nameof(CanExecuteOptimization))]
    private void ClearPartsGrid()
    {
        ClearBoardPartsGridOnly();
    }

    [RelayCommand(CanExecute = nameof(CanExecuteOptimization))]
    private async Task OptimizeSolidWoodAsync()
    {
        // Settings and selection are saved before the species and cut check, so they persist even
        // when the run is refused.
        ApplySolidWoodSettings();
        SaveCurrentSolidWoodSelection();
        if (SelectedSolidWoodSpecies is null || SelectedSolidWoodCut is null)
        {
            StatusMessage = AppText.T("StatusNeedSpeciesCut");
            return;
        }

        if (!ValidateBoardPartsForOptimization(includeBoardDimensions: false))
        {
            return;
        }

        IsBusy = true;
        ShowPartsFullscreen = false;
        StatusMessage = AppText.T("StatusComputingSolidWood");

        try
        {
            var request = BuildSolidWoodRequest();
            var result = await Task.Run(() => SolidWoodOptimizer.Optimize(request));
            var solidLines = SolidWoodOptimizer.BuildMaterialLineComparisons(request, result);
            ApplyResult(result, SolidWoodRunMode, solidLines, request.Stocks.Count);
        }
        catch (Exception ex)
        {
            StatusMessage = AppText.T("StatusSolidWoodFailed", ex.Message);
            // The solid wood dialog shows only the exception message.
            MessageBox.Show(
                AppText.T("DialogSolidWoodMessage", ex.Message),
                AppText.T("DialogSolidWoodTitle"),
                MessageBoxButton.OK,
                MessageBoxImage.Error);
        }
        finally
        {
            IsBusy = false;
            OptimizeVerbButtonBrush = null;
        }
    }

    [RelayCommand]
    private void LoadSamplePartsList()
    {
        // The confirmation appears only when parts already exist; an empty list loads the sample
        // without asking.
        if (Boards.Count > 0)
        {
            if (MessageBox.Show(
                    AppText.T("DialogSampleRequestBody"),
                    AppText.T("DialogSampleRequestTitle"),
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Question) != MessageBoxResult.Yes)
            {
                return;
            }
        }

        ApplySampleBoards();
    }

    [RelayCommand]
    private void ImportFromCsv()
    {
        if (Boards.Count > 0)
        {
            if (MessageBox.Show(
                    AppText.T("DialogCsvImportBody"),
                    AppText.T("DialogCsvImportTitle"),
                    MessageBoxButton.YesNo,
                    MessageBoxImage.Question) != MessageBoxResult.Yes)
            {
                return;
            }
        }

        var dialog = new Microsoft.Win32.OpenFileDialog
        {
            Title = AppText.T("DialogImportPartsTitle"),
            Filter = AppText.T("DialogImportPartsFilter"),
            FilterIndex = 3,
            InitialDirectory = FileDialogPreferenceDirectory()
        };

        if (dialog.ShowDialog() != true)
        {
            return;
        }

        var extension = Path.GetExtension(dialog.FileName);
        // Extensions compare case-insensitively; anything other than .xlsx or .csv shows a warning
        // and returns before the path is remembered.
        if (!string.Equals(extension, ".xlsx", StringComparison.OrdinalIgnoreCase)
            && !string.Equals(extension, ".csv", StringComparison.OrdinalIgnoreCase))
        {
            MessageBox.Show(
                AppText.T("DialogImportXlsxDeprecatedBody"),
                AppText.T("ImportXlsxDeprecatedTitle"),
                MessageBoxButton.OK,
                MessageBoxImage.Warning);
            return;
        }

        // The path is remembered before loading, so a file that fails to load still sets the next
        // dialog's folder.
        RememberFileDialogPath(dialog.FileName);
        try
        {
            var loaded = LoadBoardPartsFromFile(dialog.FileName);
            ApplyLoadedBoardParts(loaded);
            StatusMessage = AppText.T("StatusImportedParts", loaded.Count, System.IO.Path.GetFileName(dialog.FileName));
        }
        catch (Exception ex)
        {
            MessageBox.Show(AppText.T("DialogCouldNotLoadFileBody", ex.Message), AppText.T("DialogCouldNotLoadFileTitle"), MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    [RelayCommand]
    private void SavePartsList()
    {
        // Validation runs before the router bit is applied, so a refused save changes nothing.
        if (!ValidateSavePartsList(promptBlankParts: true))
        {
            return;
        }

        ApplyRouterBitFromUi();

        // With a known path the list saves in place without a dialog; a blank or whitespace path
        // goes through Save As.
        if (!string.IsNullOrWhiteSpace(_currentPartsListPath))
        {
            try
            {
                SavePartsListToPath(_currentPartsListPath);
                StatusMessage = AppText.T("StatusSavedPartsList", System.IO.Path.GetFileName(_currentPartsListPath));
            }
            catch (Exception ex)
            {
                MessageBox.Show($"Could not save parts list.\n\n{ex.Message}", "Save failed", MessageBoxButton.OK, MessageBoxImage.Error);
            }

            return;
        }

        SavePartsListAs();
    }

    [RelayCommand]
    private void SavePartsListAs()
    {
        if (!ValidateSavePartsList(promptBlankParts: true))
        {
            return;
        }

        ApplyRouterBitFromUi();

        var dialog = new Microsoft.Win32.SaveFileDialog
        {
            Title = AppText.T("DialogSavePartsTitle"),
            Filter = AppText.T("DialogSavePartsFilter"),
            FilterIndex = 1,
            FileName = !string.IsNullOrWhiteSpace(_currentPartsListPath) ? Path.GetFileName(_currentPartsListPath) : "Parts-list.sif",
            InitialDirectory = !string.IsNullOrWhiteSpace(_currentPartsListPath)
                ? System.IO.Path.GetDirectoryName(_currentPartsListPath)
                : FileDialogPreferenceDirectory()
        };

        if (dialog.ShowDialog() != true)
        {
            return;
        }

        try
        {
            RememberFileDialogPath(dialog.FileName);
            SavePartsListToPath(dialog.FileName);
            StatusMessage = AppText.T("StatusSavedPartsList", System.IO.Path.GetFileName(dialog.FileName));
        }
        catch (Exception ex)
        {
            MessageBox.Show($"Could not save parts list.\n\n{ex.Message}", "Save failed", MessageBoxButton.OK, MessageBoxImage.Error);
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

    [RelayCommand]
    private void OpenImportGuide() => OpenUrl(MachineDocLinks.ImportGuide);

    [RelayCommand]
    private void OpenSolidWoodSettings() => NavigateToSolidWoodSection();

    [RelayCommand]
    private void ExportSheetReport()
    {
        // A report needs an optimization result.
        if (Result is null)
        {
            MessageBox.Show("Run sheet optimization first to export a report.", "No optimization yet", MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }

        var dialog = new Microsoft.Win32.SaveFileDialog
        {
            Title = AppText.T("DialogSaveReportTitle"),
            Filter = AppText.T("DialogSaveReportFilter"),
            FilterIndex = 1,
            FileName = GetSuggestedReportFileName(),
            DefaultExt = ".html",
            InitialDirectory = FileDialogPreferenceDirectory()
        };

        if (dialog.ShowDialog() != true)
        {
            return;
        }

        try
        {
            RememberFileDialogPath(dialog.FileName);
            var html = BuildReportSheetsHtml();
            // Only a .html target goes through the visual report builder; any other extension gets
            // the raw HTML and reports zero rendered images. Both write UTF-8 without a byte order
            // mark.
            if (string.Equals(Path.GetExtension(dialog.FileName), ".html", StringComparison.OrdinalIgnoreCase))
            {
                var htmlPath = WithExtension(dialog.FileName, ".html");
                var report = SheetVisualReportBuilder.BuildHtmlReport(html, Path.GetFileNameWithoutExtension(htmlPath));
                File.WriteAllText(report.HtmlPath, report.Html, new UTF8Encoding(false));
                RememberAndSaveLayoutPreference(htmlPath);
                StatusMessage = AppText.T("StatusSavedHtmlReport", Path.GetFileName(htmlPath), report.ImageStats.RenderedCount);
            }
            else
            {
                File.WriteAllText(dialog.FileName, html, new UTF8Encoding(false));
                RememberAndSaveLayoutPreference(dialog.FileName);
                StatusMessage = AppText.T("StatusSavedHtmlReport", Path.GetFileName(dialog.FileName), 0);
            }
        }
        catch (Exception ex)
        {
            MessageBox.Show($"Could not save report.\n\n{ex.Message}", "Export failed", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    [RelayCommand]
    private void PrintLayouts()
    {
        if (Result is null)
        {
            MessageBox.Show("Optimize first, then print.", "Nothing to print", MessageBoxButton.OK, MessageBoxImage.Information);
            return;
        }

        try
        {
            PrintSetupResult savedPrintPreferences;
            // The setup dialog's callback turns off future prompting; cancelling the dialog aborts
            // the whole print.
            if (ShouldShowPrintSetupDialog(out var initialPreferences))
            {
                var printSetup = new PrintSetupWindow(out _)
                {
                    Owner = System.Windows.Application.Current.MainWindow,
                    DataContext = new PrintSetupViewModel(
                        initialPreferences,
                        () => ShowPrintSetupDialogOnPrint = false)
                };
                if (printSetup.ShowDialog() != true)
                {
                    return;
                }
                savedPrintPreferences = initialPreferences;
            }
            else
            {
                savedPrintPreferences = initialPreferences;
            }

            // DXF output exports to files and returns without opening the print dialog.
            if (savedPrintPreferences.OutputFormat == PrintOutputFormat.MmsDxf)
            {
                ExportSaveSequenceSheetsDxfTemp(savedPrintPreferences);
                return;
            }

            var printable = BuildPrintableLayoutPage(savedPrintPreferences);
            // The printable page is never hosted in a window, so it has to be measured, arranged
            // and laid out here; PrintVisual on an element with no layout prints nothing useful.
            printable.Measure(new System.Windows.Size(printable.Width, printable.Height));
            printable.Arrange(new Rect(0, 0, printable.Width, printable.Height));
            printable.UpdateLayout();
            // Saved before the print dialog, so the preference is kept even when the user then
            // cancels printing.
            RememberAndSaveLayoutPreference(null);

            var dialog = new PrintDialog();
            if (dialog.ShowDialog() != true)
            {
                return;
            }

            // The printer resolution is set to the same DPI the page was rendered for.
            var dpi = PrintSheetMapLayoutResult.PrintDpi;
            dialog.PrintTicket.PageResolution = new PageResolution(dpi, dpi);

            dialog.PrintVisual(printable, AppText.T("PrintDocTitle"));
            StatusMessage = AppText.T("StatusSentPrintLayout");
        }
        catch (Exception ex)
        {
            MessageBox.Show($"Could not print layouts.\n\n{ex.Message}", "Print failed", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    [RelayCommand]
    private void PrintPartLabels()
    {
        PrintPartLabelsFromPartsGrid();
    }

    private PrintSheetMapLayoutResult CreatePrintRenderOptions(int sheetsPerPrintedPage, PrintPaperSize paperSize)
    {
        // An empty hidden set is passed as null.
        var hidden = GetPrintHiddenLayoutClassIndices();
        return new PrintSheetMapLayoutResult
        {
            SheetsPerPrintedPage = sheetsPerPrintedPage,
            PrintLabelScale = PrintLabelScale,
            ShowSheetElevations = ShowSheetElevations,
            PaperSize = paperSize,
            HiddenLayoutClassRowIndices = hidden.Count > 0 ? hidden : null
        };
    }

    private static void ExportSaveSequenceSheetsDxfTemp(PrintSetupResult preferences)
    {
        var request = preferences.DxfExportRequest;
        var exporter = new DxfExporter();
        // The folder name carries the time to the second, so two exports within the same second
        // write into the same folder.
        var outputDirectory = Path.Combine(Path.GetTempPath(), "QuareTro", "mms-dxf", $"{DateTime.Now:yyyyMMdd_HHmmss}");
        var result = exporter.ExportSaveSequenceSheetsFromLoaded(request, outputDirectory);

        // Opens the output folder if it exists, otherwise the folder of the first written file;
        // with neither, nothing is opened.
        var folderToOpen = Directory.Exists(outputDirectory)
            ? outputDirectory
            : result.FilePaths.Count > 0
                ? Path.GetDirectoryName(result.FilePaths[0])
                : null;
        if (!string.IsNullOrEmpty(folderToOpen))
        {
            // UseShellExecute must be true for a folder path to open in the shell; without it
            // Process.Start tries to run the path as an executable.
            Process.Start(new ProcessStartInfo(folderToOpen) { UseShellExecute = true });
        }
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
