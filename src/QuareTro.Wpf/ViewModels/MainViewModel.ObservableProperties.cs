/*
 * Holds the main window's bindable settings and status text, and reacts when any of them changes.
 * Each [ObservableProperty] partial property gets a generated setter that raises change
 * notification and then calls the matching On…Changed hook written here. Most hooks do one or more
 * of three things: persist through SaveUiPreferences, re-raise computed properties that have no
 * setter of their own, or rerun a refresh such as the coverage planner or layout summary.
 * Quick-start and guided-demo step changes set ActiveTabIndex, and that hook then refreshes the
 * license banner or builds the coverage preview. The _isLoadingUiPreferences flag and
 * _previousDimensionDisplayMode are shared with the preference-loading code.
 */
using System;
using System.Linq;
using System.Text.Json;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using QuareTro.Models;
using QuareTro.Wpf.Converters;
using QuareTro.Wpf.Services;

namespace QuareTro.Wpf.ViewModels
{
    public partial class MainViewModel : ObservableObject
    {
        /// <summary>
        /// The status and result labels start with placeholder text, which stays until a run or
        /// import assigns real values.
        /// </summary>
        [ObservableProperty]
        public partial string StatusMessage { get; set; } = string.Empty;

        [ObservableProperty]
        public partial string StrategyLabel { get; set; } = "Strategy: -";

        [ObservableProperty]
        public partial string SheetsLabel { get; set; } = "Sheets used: -";

        [ObservableProperty]
        public partial string PlacedLabel { get; set; } = "Placed parts: -";

        [ObservableProperty]
        public partial string YieldLabel { get; set; } = "Yield: -";

        [ObservableProperty]
        public partial string MaterialCostLabel { get; set; } = "Material est: -";

        [ObservableProperty]
        public partial string LayoutHeader { get; set; } = "No cut layout yet. Run optimization first.";

        [ObservableProperty]
        public partial string LayoutMeta { get; set; } = string.Empty;

        [ObservableProperty]
        public partial string ImportStatusMessage { get; set; } = string.Empty;

        [ObservableProperty]
        public partial string LicenseStatusSummary { get; set; } = string.Empty;

        [ObservableProperty]
        public partial bool AllowRotation { get; set; } = true;

        /// <summary>
        /// False merges imported rows into the grid; true replaces the grid on import.
        /// </summary>
        [ObservableProperty]
        public partial bool ReplacePartsOnImport { get; set; }

        [ObservableProperty]
        public partial string LayoutTabWorkflowLabel { get; set; }
        [ObservableProperty]
        public partial string LayoutTabYieldComparisonLabel { get; set; }

        /// <summary>
        /// ShowSheetWorkflowYieldComparison is computed elsewhere and cannot raise its own
        /// notification, so it is re-raised whenever this label text changes.
        /// </summary>
        partial void OnLayoutTabYieldComparisonLabelChanged(string value)
        {
            OnPropertyChanged(nameof(ShowSheetWorkflowYieldComparison));
        }

        [ObservableProperty]
        public partial string LayoutTabWorkflowAdviceLabel { get; set; }
        [ObservableProperty]
        public partial bool ShowLayoutTabSheetOutcomeBanner { get; set; }
        [ObservableProperty]
        public partial string SheetCutWorkflowRecommendation { get; set; }

        partial void OnSheetCutWorkflowRecommendationChanged(string value)
        {
            // HasSheetCutWorkflowSupplement depends on the recommendation text, so it is
            // re-evaluated here for the same reason.
            OnPropertyChanged(nameof(HasSheetCutWorkflowSupplement));
        }

        [ObservableProperty]
        public partial bool IsSolidLayoutMode { get; set; }

        /// <summary>
        /// IsSheetLayoutMode is the inverse of this flag and has no setter, so it must be notified
        /// here. The sheet outcome labels are rebuilt because their content depends on which mode
        /// is active.
        /// </summary>
        partial void OnIsSolidLayoutModeChanged(bool value)
        {
            OnPropertyChanged(nameof(IsSheetLayoutMode));
            RefreshLayoutTabSheetOutcomeLabels();
        }

        /// <summary>
        /// Computed only. Its change notification comes from OnIsSolidLayoutModeChanged.
        /// </summary>
        public bool IsSheetLayoutMode => !IsSolidLayoutMode;

        [ObservableProperty]
        public partial ImageSource? CoverageFloorPreviewImage { get; set; }


        /// <summary>
        /// The default sheet is 96 by 48. The width and height hooks only refresh the cut-workflow
        /// guidance and do not call SaveUiPreferences, unlike Kerf and EdgeTrim.
        /// </summary>
        [ObservableProperty]
        public partial double SheetWidth { get; set; } = 96;

        partial void OnSheetWidthChanged(double value)
        {
            RefreshSheetCutWorkflowGuidance();
        }

        [ObservableProperty]
        public partial double SheetHeight { get; set; } = 48;

        partial void OnSheetHeightChanged(double value)
        {
            RefreshSheetCutWorkflowGuidance();
        }

        [ObservableProperty]
        public partial double Kerf { get; set; } = 0.125;

        partial void OnKerfChanged(double value)
        {
            // EffectiveSheetKerf is re-raised from the Kerf, SheetCutWorkflow, SelectedRouterBitId
            // and RouterBitClearanceInches hooks. Any new input to that computed value needs the
            // same notification.
            OnPropertyChanged(nameof(EffectiveSheetKerf));
            SaveUiPreferences();
        }

        [ObservableProperty]
        public partial double EdgeTrim { get; set; } = 1;

        partial void OnEdgeTrimChanged(double value)
        {
            SaveUiPreferences();
        }

        [ObservableProperty]
        public partial bool IsSheetOptimizationBusy { get; set; }

        partial void OnIsSheetOptimizationBusyChanged(bool value)
        {
            // Both busy flags feed the same RefreshOptimizationBusyState, so the combined busy
            // state is recomputed whichever optimizer starts or finishes.
            RefreshOptimizationBusyState();
        }

        [ObservableProperty]
        public partial bool IsSolidWoodOptimizationBusy { get; set; }

        partial void OnIsSolidWoodOptimizationBusyChanged(bool value)
        {
            RefreshOptimizationBusyState();
        }

        [ObservableProperty]
        public partial SheetCutWorkflow SheetCutWorkflow { get; set; } = SheetCutWorkflow.CncNestCabinetParts;

        /// <summary>
        /// Switching workflow changes whether CNC settings apply. The CNC flag, effective kerf and
        /// nest spacing summary are all re-raised before the choice is saved.
        /// </summary>
        partial void OnSheetCutWorkflowChanged(SheetCutWorkflow value)
        {
            OnPropertyChanged(nameof(IsCncSheetWorkflow));
            OnPropertyChanged(nameof(EffectiveSheetKerf));
            OnPropertyChanged(nameof(CncNestSpacingSummary));
            SaveUiPreferences();
        }

        [ObservableProperty]
        public partial string? SelectedRouterBitId { get; set; }

        /// <summary>
        /// The router bit and its clearance both feed the effective kerf and the CNC spacing
        /// summary, so each change re-raises both and then saves.
        /// </summary>
        partial void OnSelectedRouterBitIdChanged(string? value)
        {
            OnPropertyChanged(nameof(EffectiveSheetKerf));
            OnPropertyChanged(nameof(CncNestSpacingSummary));
            SaveUiPreferences();
        }

        /// <summary>
        /// The default clearance comes from RouterBit.DefaultClearanceInches rather than a literal
        /// here.
        /// </summary>
        [ObservableProperty]
        public partial double RouterBitClearanceInches { get; set; } = RouterBit.DefaultClearanceInches;

        partial void OnRouterBitClearanceInchesChanged(double value)
        {
            OnPropertyChanged(nameof(EffectiveSheetKerf));
            OnPropertyChanged(nameof(CncNestSpacingSummary));
            SaveUiPreferences();
        }

        [ObservableProperty]
        public partial bool AssumeVisibleGrainForTesting { get; set; } = true;

        partial void OnAssumeVisibleGrainForTestingChanged(bool value)
        {
            SaveUiPreferences();
        }

        /// <summary>
        /// A plain index with a default of 0. Its meaning comes from the view that binds it.
        /// </summary>
        [ObservableProperty]
        public partial int SheetGrainEdgeIndex { get; set; }

        partial void OnSheetGrainEdgeIndexChanged(int value)
        {
            SaveUiPreferences();
        }

        [ObservableProperty]
        public partial string PartGrainDirectionLabel { get; set; } = "Length";

        partial void OnPartGrainDirectionLabelChanged(string value)
        {
            SaveUiPreferences();
        }

        [ObservableProperty]
        public partial bool MaterialHasGrain { get; set; } = true;

        partial void OnMaterialHasGrainChanged(bool value)
        {
            SaveUiPreferences();
        }

        [ObservableProperty]
        public partial bool MatchGrainDirection { get; set; } = true;

        partial void OnMatchGrainDirectionChanged(bool value)
        {
            SaveUiPreferences();
        }

        [ObservableProperty]
        public partial double SolidBoardLength { get; set; } = 96;

        partial void OnSolidBoardLengthChanged(double value)
        {
            SaveUiPreferences();
        }

        /// <summary>
        /// The solid-wood kerf defaults to Sheet.DefaultKerf and is stored separately from the
        /// sheet Kerf, whose default is the literal 0.125.
        /// </summary>
        [ObservableProperty]
        public partial double SolidKerfWidth { get; set; } = Sheet.DefaultKerf;

        partial void OnSolidKerfWidthChanged(double value)
        {
            SaveUiPreferences();
        }

        [ObservableProperty]
        public partial double SolidExtraWidth { get; set; } = 0.5;

        partial void OnSolidExtraWidthChanged(double value)
        {
            SaveUiPreferences();
        }

        [ObservableProperty]
        public partial double SolidExtraLength { get; set; } = 0.5;

        partial void OnSolidExtraLengthChanged(double value)
        {
            SaveUiPreferences();
        }

        [ObservableProperty]
        public partial double SolidCrosscutGap { get; set; } = 1;

        partial void OnSolidCrosscutGapChanged(double value)
        {
            SaveUiPreferences();
        }

        [ObservableProperty]
        public partial double SolidEdgeTrim { get; set; } = 1;

        partial void OnSolidEdgeTrimChanged(double value)
        {
            SaveUiPreferences();
        }

        /// <summary>
        /// The start and end trims default to 0, so boards are used from their ends unless set.
        /// </summary>
        [ObservableProperty]
        public partial double SolidBoardStartTrim { get; set; }

        partial void OnSolidBoardStartTrimChanged(double value)
        {
            SaveUiPreferences();
        }

        [ObservableProperty]
        public partial double SolidBoardEndTrim { get; set; }

        partial void OnSolidBoardEndTrimChanged(double value)
        {
            SaveUiPreferences();
        }

        [ObservableProperty]
        public partial double SolidNominalThicknessInches { get; set; } = 0.75;

        partial void OnSolidNominalThicknessInchesChanged(double value)
        {
            // Besides saving, the thickness change recalls
            // RefreshSolidMaterialCostLabelFromLastRun so the cost label follows the new thickness
            // without a new optimization.
            SaveUiPreferences();
            RefreshSolidMaterialCostLabelFromLastRun();
        }

        [ObservableProperty]
        public partial string SolidAdditionalStockWidthsCsv { get; set; } = string.Empty;

        partial void OnSolidAdditionalStockWidthsCsvChanged(string value)
        {
            SaveUiPreferences();
        }

        [ObservableProperty]
        public partial bool UsePreferredSolidStockWidths { get; set; }

        partial void OnUsePreferredSolidStockWidthsChanged(bool value)
        {
            // SolidPanelModeLabel reads this flag, so it is re-raised before saving.
            OnPropertyChanged(nameof(SolidPanelModeLabel));
            SaveUiPreferences();
        }

        [ObservableProperty]
        public partial string SolidWoodSettingsSaveHint { get; set; } = string.Empty;

        /// <summary>
        /// The default display is imperial fractions, matching the enum member name
        /// ImperialFraction16.
        /// </summary>
        [ObservableProperty]
        public partial DimensionDisplayMode DimensionDisplayMode { get; set; } = DimensionDisplayMode.ImperialFraction16;

        partial void OnDimensionDisplayModeChanged(DimensionDisplayMode value)
        {
            // The stock-width CSV is converted from the old mode to the new one, but only on a
            // user change. While preferences are loading, the text is already in the loaded mode
            // and is left alone.
            if (!_isLoadingUiPreferences)
                ConvertSolidAdditionalStockWidthsForModeChange(_previousDimensionDisplayMode, value);

            // The previous mode is updated only after the conversion above has read it. Swapping
            // these two steps would convert from the new mode to itself.
            _previousDimensionDisplayMode = value;
            SaveUiPreferences();
            // Every unit-dependent label and suffix is re-raised. The layout and coverage planner
            // are then redrawn so shown dimensions use the new units.
            OnPropertyChanged(nameof(UseMetricDisplay));
            OnPropertyChanged(nameof(UseFineImperialFractions));
            OnPropertyChanged(nameof(CanAdjustImperialPrecision));
            OnPropertyChanged(nameof(DisplayUnitsBadge));
            OnPropertyChanged(nameof(WorkingUnitSuffix));
            OnPropertyChanged(nameof(CoverageMaterialLengthLabel));
            OnPropertyChanged(nameof(CoverageMaterialWidthLabel));
            OnPropertyChanged(nameof(SolidAdditionalStockWidthsLabel));
            OnPropertyChanged(nameof(SolidAdditionalStockWidthsExample));
            RefreshLayoutDisplayForUnits();
            NotifyCoveragePlannerChanged();
        }

        [ObservableProperty]
        public partial string PartGroupColumnHeader { get; set; } = DefaultPartGroupColumnHeader;

        partial void OnPartGroupColumnHeaderChanged(string value)
        {
            // A blank header is replaced by the default. That nested assignment runs this hook
            // again with a non-blank value, and that second call does the save and notification.
            // The return stops the first call from saving the blank value.
            if (string.IsNullOrWhiteSpace(value))
            {
                PartGroupColumnHeader = DefaultPartGroupColumnHeader;
                return;
            }

            SaveUiPreferences();
            OnPropertyChanged(nameof(PartGroupTagCheckLabel));
        }

        [ObservableProperty]
        public partial bool InputLengthThenWidthForSheetParts { get; set; } = true;

        partial void OnInputLengthThenWidthForSheetPartsChanged(bool value)
        {
            // This flag swaps which dimension comes first in sheet part entry, so both column
            // headers are re-raised.
            OnPropertyChanged(nameof(PrimaryPartDimensionHeader));
            OnPropertyChanged(nameof(SecondaryPartDimensionHeader));
            SaveUiPreferences();
        }

        /// <summary>
        /// Room sizes are in feet and piece sizes in inches. The defaults give a 10 by 12 ft room,
        /// 48 by 36 in pieces and 10 percent waste. Each change recalculates the planner and is not
        /// saved here.
        /// </summary>
        [ObservableProperty]
        public partial double CoverageRoomLengthFeet { get; set; } = 10;

        partial void OnCoverageRoomLengthFeetChanged(double value)
        {
            NotifyCoveragePlannerChanged();
        }

        [ObservableProperty]
        public partial double CoverageRoomWidthFeet { get; set; } = 12;

        partial void OnCoverageRoomWidthFeetChanged(double value)
        {
            NotifyCoveragePlannerChanged();
        }

        [ObservableProperty]
        public partial double CoveragePieceLengthInches { get; set; } = 48;

        partial void OnCoveragePieceLengthInchesChanged(double value)
        {
            NotifyCoveragePlannerChanged();
        }

        [ObservableProperty]
        public partial double CoveragePieceWidthInches { get; set; } = 36;

        partial void OnCoveragePieceWidthInchesChanged(double value)
        {
            NotifyCoveragePlannerChanged();
        }

        [ObservableProperty]
        public partial double CoverageWastePercent { get; set; } = 10;

        partial void OnCoverageWastePercentChanged(double value)
        {
            NotifyCoveragePlannerChanged();
        }

        [ObservableProperty]
        public partial double CoverageUnitCost { get; set; }

        partial void OnCoverageUnitCostChanged(double value)
        {
            NotifyCoveragePlannerChanged();
        }

        [ObservableProperty]
        public partial int CoverageDirectionIndex { get; set; }

        partial void OnCoverageDirectionIndexChanged(int value)
        {
            NotifyCoveragePlannerChanged();
        }

        [ObservableProperty]
        public partial int CoverageRoomShapeIndex { get; set; }

        partial void OnCoverageRoomShapeIndexChanged(int value)
        {
            // IsLShapedRoom and IsCombinedRoom are derived from this index. Leaving the combined
            // shape clears any pending combined-room drag, so a half-finished drag is not applied
            // to another shape.
            OnPropertyChanged(nameof(IsLShapedRoom));
            OnPropertyChanged(nameof(IsCombinedRoom));
            if (!IsCombinedRoom)
                _hasPendingCombinedRoomDrag = false;

            NotifyCoveragePlannerChanged();
        }

        /// <summary>
        /// The notch width and depth describe the L-shaped room's cut-out, and any change
        /// recalculates the planner.
        /// </summary>
        [ObservableProperty]
        public partial double CoverageLNotchWidthFeet { get; set; } = 4;

        partial void OnCoverageLNotchWidthFeetChanged(double value)
        {
            NotifyCoveragePlannerChanged();
        }

        [ObservableProperty]
        public partial double CoverageLNotchDepthFeet { get; set; } = 3;

        partial void OnCoverageLNotchDepthFeetChanged(double value)
        {
            NotifyCoveragePlannerChanged();
        }

        [ObservableProperty]
        public partial double CoverageSecondRectLengthFeet { get; set; } = 4;

        partial void OnCoverageSecondRectLengthFeetChanged(double value)
        {
            // The second-rectangle size and offset fields go through
            // OnCoverageSecondRectFieldChanged instead of calling NotifyCoveragePlannerChanged
            // directly.
            OnCoverageSecondRectFieldChanged();
        }

        [ObservableProperty]
        public partial double CoverageSecondRectWidthFeet { get; set; } = 3;

        partial void OnCoverageSecondRectWidthFeetChanged(double value)
        {
            OnCoverageSecondRectFieldChanged();
        }

        [ObservableProperty]
        public partial double CoverageSecondRectOffsetXFeet { get; set; } = 8;

        partial void OnCoverageSecondRectOffsetXFeetChanged(double value)
        {
            OnCoverageSecondRectFieldChanged();
        }

        [ObservableProperty]
        public partial double CoverageSecondRectOffsetYFeet { get; set; } = 3;

        partial void OnCoverageSecondRectOffsetYFeetChanged(double value)
        {
            OnCoverageSecondRectFieldChanged();
        }

        [ObservableProperty]
        public partial int ActiveTabIndex { get; set; }

        partial void OnActiveTabIndexChanged(int value)
        {
            // Only two tabs react. Settings refreshes the license banner, and the coverage planner
            // builds its floor preview. Every other tab index returns without doing anything.
            if (value == TabSettings)
            {
                RefreshLicenseBanner();
                return;
            }

            if (value != TabCoveragePlanner) return;

            // With no WPF Application or dispatcher, the preview is built synchronously.
            var dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null)
            {
                BuildCoverageFloorPreview();
                return;
            }

            // Otherwise the build is queued at Background priority, so it runs after the tab
            // switch has been processed rather than blocking it.
            dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(BuildCoverageFloorPreview));
        }

        [ObservableProperty]
        public partial int ImportStatusLevel { get; set; }

        partial void OnImportStatusLevelChanged(int value)
        {
            // The level controls both whether the banner shows and its fill colour. The text hook
            // below re-raises only visibility.
            OnPropertyChanged(nameof(ShowImportStatusBanner));
            OnPropertyChanged(nameof(ImportStatusBannerFill));
        }

        [ObservableProperty]
        public partial string ImportStatusBannerText { get; set; } = string.Empty;

        partial void OnImportStatusBannerTextChanged(string value)
        {
            OnPropertyChanged(nameof(ShowImportStatusBanner));
        }

        [ObservableProperty]
        public partial bool ShowQuickStart { get; set; }

        partial void OnShowQuickStartChanged(bool value)
        {
            RaiseQuickStartHighlightChanges();
            // The flag is not saved while preferences are loading, so restoring it does not write
            // it straight back.
            if (!_isLoadingUiPreferences)
                SaveUiPreferences();
        }

        [ObservableProperty]
        public partial int QuickStartStepIndex { get; set; }

        partial void OnQuickStartStepIndexChanged(int value)
        {
            // All step-dependent text, navigation state and highlights are re-raised before any
            // tab change.
            OnPropertyChanged(nameof(QuickStartIsPickingPath));
            OnPropertyChanged(nameof(QuickStartProgressLabel));
            OnPropertyChanged(nameof(QuickStartStepTitle));
            OnPropertyChanged(nameof(QuickStartStepDescription));
            OnPropertyChanged(nameof(QuickStartStepWhy));
            OnPropertyChanged(nameof(QuickStartStepDoNext));
            OnPropertyChanged(nameof(CanQuickStartGoBack));
            OnPropertyChanged(nameof(QuickStartNextLabel));
            OnPropertyChanged(nameof(QuickStartCanGoNext));
            RaiseQuickStartHighlightChanges();

            // The tab is switched only while quick start is shown. Changing the step index with
            // the guide hidden updates text but leaves the current tab.
            if (!ShowQuickStart)
                return;

            // On the sheet path, step 7 opens the Layout tab. On the solid path, step 9 does. Any
            // other step, for example sheet step 6, opens the Optimization tab.
            if (QuickStartPath == QuickStartPathSheet && value == 7)
            {
                ActiveTabIndex = TabLayout;
                return;
            }

            if (QuickStartPath == QuickStartPathSolid && value == 9)
            {
                ActiveTabIndex = TabLayout;
                return;
            }

            ActiveTabIndex = TabOptimization;
        }

        [ObservableProperty]
        public partial int QuickStartPath { get; set; }

        partial void OnQuickStartPathChanged(int value)
        {
            // A path change alters the total steps and each step's text. It re-raises them but
            // does not change the tab or the step index.
            OnPropertyChanged(nameof(QuickStartIsPickingPath));
            OnPropertyChanged(nameof(QuickStartPathChosen));
            OnPropertyChanged(nameof(QuickStartPathLabel));
            OnPropertyChanged(nameof(QuickStartTotalSteps));
            OnPropertyChanged(nameof(QuickStartProgressLabel));
            OnPropertyChanged(nameof(QuickStartStepTitle));
            OnPropertyChanged(nameof(QuickStartStepDescription));
            OnPropertyChanged(nameof(QuickStartStepWhy));
            OnPropertyChanged(nameof(QuickStartStepDoNext));
            OnPropertyChanged(nameof(QuickStartNextLabel));
            OnPropertyChanged(nameof(QuickStartCanGoNext));
            RaiseQuickStartHighlightChanges();
        }

        [ObservableProperty]
        public partial bool ShowGuidedDemo { get; set; }

        partial void OnShowGuidedDemoChanged(bool value)
        {
            // The four highlight flags depend on whether the demo is shown, as well as on the
            // step.
            OnPropertyChanged(nameof(ShowGuidedDemoPrompt));
            OnPropertyChanged(nameof(HighlightImportButton));
            OnPropertyChanged(nameof(HighlightMaterialPanel));
            OnPropertyChanged(nameof(HighlightOptimizeButton));
            OnPropertyChanged(nameof(HighlightExportReportButton));
        }

        [ObservableProperty]
        public partial int GuidedDemoStepIndex { get; set; }

        partial void OnGuidedDemoStepIndexChanged(int value)
        {
            OnPropertyChanged(nameof(GuidedDemoStepTitle));
            OnPropertyChanged(nameof(GuidedDemoStepDescription));
            OnPropertyChanged(nameof(GuidedDemoWhyItMatters));
            OnPropertyChanged(nameof(GuidedDemoNextAction));
            OnPropertyChanged(nameof(CanGuidedDemoGoBack));
            OnPropertyChanged(nameof(GuidedDemoNextLabel));
            OnPropertyChanged(nameof(HighlightImportButton));
            OnPropertyChanged(nameof(HighlightMaterialPanel));
            OnPropertyChanged(nameof(HighlightOptimizeButton));
            OnPropertyChanged(nameof(HighlightExportReportButton));

            // As with quick start, the tab follows the demo step only while the demo is visible.
            if (!ShowGuidedDemo)
                return;

            // Steps 5 and 8 open Layout. Step 6 opens Settings, which also refreshes the license
            // banner through OnActiveTabIndexChanged. All other steps open Optimization.
            if (value == 5 || value == 8)
            {
                ActiveTabIndex = TabLayout;
                return;
            }

            if (value == 6)
            {
                ActiveTabIndex = TabSettings;
                return;
            }

            ActiveTabIndex = TabOptimization;
        }

        [ObservableProperty]
        public partial string MaterialNameFilter { get; set; } = string.Empty;

        partial void OnMaterialNameFilterChanged(string value)
        {
            // MaterialScopeMatchSummary depends on the filter text and is re-raised on each
            // keystroke-level change.
            OnPropertyChanged(nameof(MaterialScopeMatchSummary));
        }

        [ObservableProperty]
        public partial bool LayoutSheetPairsHorizontal { get; set; } = true;

        partial void OnLayoutSheetPairsHorizontalChanged(bool value)
        {
            // LayoutSheetPairsVertical is computed from this flag. The layout summary is rebuilt
            // only in sheet mode, because solid mode does not use sheet pairing.
            OnPropertyChanged(nameof(LayoutSheetPairsVertical));
            if (!IsSolidLayoutMode)
                UpdateLayoutTabSummary();
        }

        [ObservableProperty]
        public partial bool ShowGrainOverlayInLayout { get; set; }

        /// <summary>
        /// The overlay, callout and label-print toggles only persist. Nothing else in this file
        /// reacts to them.
        /// </summary>
        partial void OnShowGrainOverlayInLayoutChanged(bool value)
        {
            SaveUiPreferences();
        }

        [ObservableProperty]
        public partial bool ShowDatumCoordinateCallouts { get; set; }

        partial void OnShowDatumCoordinateCalloutsChanged(bool value)
        {
            SaveUiPreferences();
        }

        [ObservableProperty]
        public partial bool LabelPrintIncludePartName { get; set; }

        partial void OnLabelPrintIncludePartNameChanged(bool value)
        {
            SaveUiPreferences();
        }

        [ObservableProperty]
        public partial bool LabelPrintIncludeCutSize { get; set; }

        partial void OnLabelPrintIncludeCutSizeChanged(bool value)
        {
            SaveUiPreferences();
        }

        [ObservableProperty]
        public partial bool LabelPrintIncludeMaterial { get; set; }

        partial void OnLabelPrintIncludeMaterialChanged(bool value)
        {
            SaveUiPreferences();
        }

        [ObservableProperty]
        public partial bool LabelPrintIncludeGroupTag { get; set; }

        partial void OnLabelPrintIncludeGroupTagChanged(bool value)
        {
            SaveUiPreferences();
        }

        [ObservableProperty]
        public partial bool LabelPrintIncludeSheetNumber { get; set; }

        partial void OnLabelPrintIncludeSheetNumberChanged(bool value)
        {
            SaveUiPreferences();
        }

        [ObservableProperty]
        public partial double LayoutZoomPercent { get; set; } = 100;

        partial void OnLayoutZoomPercentChanged(double value)
        {
            // Zoom is held between 50 and 250 percent. An out-of-range value is replaced with the
            // clamped one, which runs this hook again. For example, 260 becomes 250, the second
            // call finds a difference of 0, and it raises the zoom notifications.
            var clamped = Math.Max(50d, Math.Min(250d, value));
            // The small tolerance stops floating-point noise from causing a pointless
            // reassignment.
            if (Math.Abs(clamped - value) > 0.000001)
            {
                LayoutZoomPercent = clamped;
                return;
            }

            OnPropertyChanged(nameof(LayoutSheetPreviewMaxHeight));
            OnPropertyChanged(nameof(LayoutZoomLabel));
        }

        [RelayCommand]
        private void ZoomLayoutOut()
        {
            // The step is 10 percent. From 55, this gives 45, and the hook clamps that to 50.
            // Saving comes after the clamp, so the stored zoom is always within range.
            LayoutZoomPercent -= 10;
            SaveUiPreferences();
        }

        [RelayCommand]
        private void ZoomLayoutIn()
        {
            // Zoom is saved only in these two commands, not in the zoom hook. A zoom set any other
            // way is not persisted here.
            LayoutZoomPercent += 10;
            SaveUiPreferences();
        }
    }
}
