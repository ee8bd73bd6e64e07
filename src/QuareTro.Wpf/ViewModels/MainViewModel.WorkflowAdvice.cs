/*
 * Partial of the main view model that derives UI state. It covers quick-start and guided-demo
 * highlight flags keyed on path and step index, the material-scope summary, layout zoom,
 * label-print availability, the sheet-workflow outcome banner, and appending or replacing parts
 * from a kitchen project. RefreshLayoutTabSheetOutcomeLabels is the hub for the banner: it fills
 * three label properties from BuildSheetWorkflowYieldComparisonText and BuildLayoutWorkflowAdvice,
 * using the last-run yield and sheet-count fields per cutting mode, and then refreshes the
 * shape-based recommendation. Most flags here are expression-bodied and raise no change
 * notification themselves. Callers must invoke the Raise/Refresh helpers after the inputs change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Printing;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using QuareTro.Core;
using QuareTro.Models;

namespace QuareTro.Wpf.ViewModels;

public partial class MainViewModel : ObservableObject
{
    /// <summary>
    /// Because &amp;&amp; binds tighter than ||, this reads as (quick start on the sheet path at
    /// step 6 or the solid path at step 8) or (guided demo at step 4 or 7). Solid step 8 also
    /// lights HighlightOptimizeSolidWoodButton.
    /// </summary>
    public bool HighlightOptimizeButton =>
        ShowQuickStart && ((QuickStartPath == QuickStartPathSheet && QuickStartStepIndex == 6)
                           || (QuickStartPath == QuickStartPathSolid && QuickStartStepIndex == 8))
        || ShowGuidedDemo && (GuidedDemoStepIndex == 4 || GuidedDemoStepIndex == 7);
    /// <summary>
    /// True on sheet-path step 8 of the quick start, or on guided-demo step 5 or 8.
    /// </summary>
    public bool HighlightExportReportButton =>
        ShowQuickStart && (QuickStartPath == QuickStartPathSheet && QuickStartStepIndex == 8)
        || ShowGuidedDemo && (GuidedDemoStepIndex == 5 || GuidedDemoStepIndex == 8);
    /// <summary>
    /// These three flags are each lit on one sheet-path step: 2, 3 and 5 respectively.
    /// </summary>
    public bool HighlightSheetSizeFields => ShowQuickStart && QuickStartPath == QuickStartPathSheet && QuickStartStepIndex == 2;
    public bool HighlightSheetCutWorkflow => ShowQuickStart && QuickStartPath == QuickStartPathSheet && QuickStartStepIndex == 3;
    public bool HighlightVisibleGrainOption => ShowQuickStart && QuickStartPath == QuickStartPathSheet && QuickStartStepIndex == 5;
    /// <summary>
    /// Lit on tour step 4 or sheet-path step 1.
    /// </summary>
    public bool HighlightPlywoodGroup =>
        ShowQuickStart && ((QuickStartPath == QuickStartPathTour && QuickStartStepIndex == 4)
                           || (QuickStartPath == QuickStartPathSheet && QuickStartStepIndex == 1));
    /// <summary>
    /// Lit on tour step 5 or solid-path step 1. Tour step 5 also lights HighlightPanelModePill.
    /// </summary>
    public bool HighlightSolidGroup =>
        ShowQuickStart && ((QuickStartPath == QuickStartPathTour && QuickStartStepIndex == 5)
                           || (QuickStartPath == QuickStartPathSolid && QuickStartStepIndex == 1));
    /// <summary>
    /// Stays lit across three consecutive solid-path steps, 2 through 4.
    /// </summary>
    public bool HighlightSolidWoodSettingsButton =>
        ShowQuickStart && QuickStartPath == QuickStartPathSolid && (QuickStartStepIndex == 2 || QuickStartStepIndex == 3 || QuickStartStepIndex == 4);
    public bool HighlightOptimizeSolidWoodButton =>
        ShowQuickStart && QuickStartPath == QuickStartPathSolid && QuickStartStepIndex == 8;
    public bool HighlightPanelModePill =>
        ShowQuickStart && ((QuickStartPath == QuickStartPathSolid && QuickStartStepIndex == 5)
                           || (QuickStartPath == QuickStartPathTour && QuickStartStepIndex == 5));
    public bool CanQuickStartGoBack => QuickStartStepIndex > 0;
    /// <summary>
    /// While a path is being picked, the label is always "Next", and QuickStartCanGoNext is false.
    /// Otherwise it switches to "Finish" once the index reaches QuickStartTotalSteps.
    /// </summary>
    public string QuickStartNextLabel => QuickStartIsPickingPath
        ? "Next"
        : (QuickStartStepIndex >= QuickStartTotalSteps ? "Finish" : "Next");
    public bool QuickStartCanGoNext => !QuickStartIsPickingPath;

    /// <summary>
    /// The highlight flags are computed, so this must run whenever ShowQuickStart, QuickStartPath,
    /// QuickStartStepIndex, ShowGuidedDemo or GuidedDemoStepIndex change. Otherwise bound controls
    /// keep stale highlighting.
    /// </summary>
    private void RaiseQuickStartHighlightChanges()
    {
        OnPropertyChanged(nameof(HighlightImportButton));
        OnPropertyChanged(nameof(HighlightMaterialPanel));
        OnPropertyChanged(nameof(HighlightOptimizeButton));
        OnPropertyChanged(nameof(HighlightExportReportButton));
        OnPropertyChanged(nameof(HighlightSheetSizeFields));
        OnPropertyChanged(nameof(HighlightSheetCutWorkflow));
        OnPropertyChanged(nameof(HighlightVisibleGrainOption));
        OnPropertyChanged(nameof(HighlightPlywoodGroup));
        OnPropertyChanged(nameof(HighlightSolidGroup));
        OnPropertyChanged(nameof(HighlightSolidWoodSettingsButton));
        OnPropertyChanged(nameof(HighlightOptimizeSolidWoodButton));
        OnPropertyChanged(nameof(HighlightPanelModePill));
    }

    /// <summary>Human-readable scope for Apply — counts parts whose name contains the filter (Ctrl+F-style match).</summary>
    public string MaterialScopeMatchSummary
    {
        get
        {
            // An empty list short-circuits before the filter is read. A blank or whitespace filter
            // counts every part. For example, 10 parts with 3 matching the filter give "3 of 10
            // parts".
            int total = Parts.Count;
            if (total == 0)
                return "No parts in the list yet.";

            var filter = MaterialNameFilter;
            if (string.IsNullOrWhiteSpace(filter))
                return $"Apply will affect: all {total} part{(total == 1 ? "" : "s")}.";

            int n = Parts.Count(p => PartMatchesScope(p, filter));
            if (n == 0)
                return $"Apply will affect: 0 of {total} parts — no name contains ‘{filter}’.";
            return $"Apply will affect: {n} of {total} parts (name contains ‘{filter}’).";
        }
    }

    /// <summary>Dock stacked sheets: uses opposite <see cref="LayoutSheetPairsHorizontal"/>.</summary>
    public bool LayoutSheetPairsVertical => !LayoutSheetPairsHorizontal;

    /// <summary>Per-sheet max height in the Layout tab scroll (scales with <see cref="LayoutZoomPercent"/>).</summary>
    public double LayoutSheetPreviewMaxHeight => 340.0 * (LayoutZoomPercent / 100.0);

    /// <summary>
    /// The "0" format drops decimals, so a zoom of 125 shows "125%". The preview max height then
    /// becomes 340 × 1.25 = 425.
    /// </summary>
    public string LayoutZoomLabel => $"{LayoutZoomPercent:0}%";

    /// <summary>
    /// The toolkit generates ResetLayoutZoomCommand from this method.
    /// </summary>
    [RelayCommand]
    private void ResetLayoutZoom() =>
        LayoutZoomPercent = 100;

    public bool HasSheetCutWorkflowSupplement =>
        !string.IsNullOrWhiteSpace(SheetCutWorkflowRecommendation);

    public bool ShowSheetWorkflowYieldComparison =>
        !string.IsNullOrWhiteSpace(LayoutTabYieldComparisonLabel);

    /// <summary>True when the last sheet pack used at least one sheet (Sheet Numbers label print).</summary>
    public bool CanPrintSheetNumbers =>
        (_lastOptimizationResult?.Sheets?.Count ?? 0) > 0;

    /// <summary>Part Setup Grouping checkbox label — kind-specific, not fixed "Tag".</summary>
    public string PartGroupTagCheckLabel => "Grouping (" + PartGroupColumnHeader + ")";
    /// <summary>
    /// The sheet-number field only counts when the last pack produced sheets. Selecting sheet
    /// number alone with no sheets therefore yields false.
    /// </summary>
    public bool HasAnyLabelPrintFieldSelected =>
        LabelPrintIncludePartName || LabelPrintIncludeCutSize || LabelPrintIncludeMaterial
        || LabelPrintIncludeGroupTag || (LabelPrintIncludeSheetNumber && CanPrintSheetNumbers);

    /// <summary>
    /// Call after _lastOptimizationResult changes so bindings re-read CanPrintSheetNumbers.
    /// </summary>
    private void RefreshPartLabelPrintAvailability()
    {
        OnPropertyChanged(nameof(CanPrintSheetNumbers));
    }

    /// <summary>
    /// Any value not listed, including RipFirstThenCrosscutShop's shop default, falls to "Rip-first
    /// shop".
    /// </summary>
    private static string ShortSheetWorkflowCaption(SheetCutWorkflow mode) => mode switch
    {
        SheetCutWorkflow.RipFirstThenCrosscutShop => "Rip-first (columns)",
        SheetCutWorkflow.StrictClearRipAndCrosscutPerSheet => "Strict (guillotine)",
        SheetCutWorkflow.CncNestCabinetParts => "CNC nest (cabinet parts)",
        _ => "Rip-first shop"
    };

    private void RefreshLayoutTabSheetOutcomeLabels()
    {
        // Solid layouts have no sheet workflows, so all three labels are cleared and the banner
        // hidden. Cut-workflow guidance is still refreshed before returning.
        if (IsSolidLayoutMode)
        {
            LayoutTabWorkflowLabel = string.Empty;
            LayoutTabYieldComparisonLabel = string.Empty;
            LayoutTabWorkflowAdviceLabel = string.Empty;
            ShowLayoutTabSheetOutcomeBanner = false;
            RefreshSheetCutWorkflowGuidance();
            return;
        }

        var layoutResult = _lastOptimizationResult;
        // The caption appears only when a workflow was recorded and the result is a sheet
        // (non-linear) layout, for example "This layout · Strict (guillotine)".
        LayoutTabWorkflowLabel = _lastSheetLayoutWorkflow != null
            && layoutResult != null
            && !layoutResult.IsLinear
            ? "This layout · " + ShortSheetWorkflowCaption(_lastSheetLayoutWorkflow.Value)
            : string.Empty;

        LayoutTabYieldComparisonLabel = BuildSheetWorkflowYieldComparisonText();
        LayoutTabWorkflowAdviceLabel = BuildLayoutWorkflowAdvice(layoutResult);

        // The banner shows if any of the three labels has text.
        ShowLayoutTabSheetOutcomeBanner =
            !string.IsNullOrWhiteSpace(LayoutTabWorkflowLabel)
            || !string.IsNullOrWhiteSpace(LayoutTabYieldComparisonLabel)
            || !string.IsNullOrWhiteSpace(LayoutTabWorkflowAdviceLabel);
        RefreshSheetCutWorkflowGuidance();
    }

    /// <summary>
    /// Returns the first matching advice in priority order: packing-result flags, then per-mode
    /// history in the _last* fields. It returns empty when there is no result or no sheets.
    /// </summary>
    private string BuildLayoutWorkflowAdvice(PackingResult? sheetResult)
    {
        if (sheetResult?.Sheets == null || sheetResult.Sheets.Count == 0)
            return string.Empty;

        if (sheetResult.RipFirstLacksClearRipLanes)
        {
            return "Rip-first column layout is shown — verify cut guides; at least one sheet may lack a clear full-height rip between strips.";
        }

        // Lifted < on int? is already false when either side is null. The explicit null checks
        // keep the intent readable. Example: rip 3 versus strict 4 produces the "Strict layout
        // kept" message.
        if (sheetResult.RipWouldSaveSheetsVsStrict
            && sheetResult.RipComparisonSheetCount != null
            && sheetResult.StrictComparisonSheetCount != null
            && sheetResult.RipComparisonSheetCount < sheetResult.StrictComparisonSheetCount)
        {
            return $"Rip-first comparison used {sheetResult.RipComparisonSheetCount} sheet(s) vs Strict {sheetResult.StrictComparisonSheetCount}. "
                 + "Strict layout kept — switch to Rip-first shop for the denser column nest.";
        }

        if (sheetResult.RejectedLooseRipForMissingRipLanes
            && sheetResult.RipComparisonSheetCount != null
            && sheetResult.StrictComparisonSheetCount != null
            && sheetResult.RipComparisonSheetCount < sheetResult.StrictComparisonSheetCount)
        {
            return $"A {sheetResult.RipComparisonSheetCount}-sheet Rip-first nest would save material but lacks clear column rip lanes — "
                 + $"Strict layout kept ({sheetResult.StrictComparisonSheetCount} sheets).";
        }

        // Requires both the current selection and the last run to be Strict. The later branch with
        // the same counts covers the case where the selection has since changed.
        if (SheetCutWorkflow == SheetCutWorkflow.StrictClearRipAndCrosscutPerSheet
            && _lastSheetLayoutWorkflow == SheetCutWorkflow.StrictClearRipAndCrosscutPerSheet
            && _lastSheetsRipFirstShop != null
            && _lastSheetsStrict != null
            && _lastSheetsRipFirstShop < _lastSheetsStrict)
        {
            return "Strict trades yield for guillotine cut-path clarity. Compare with Rip-first (column strips) if you want fewer sheets.";
        }

        // Only one of the two main modes has a recorded yield, so the user is prompted to run the
        // other.
        if (_lastYieldRipFirstShop != null && _lastYieldStrict == null)
        {
            return "Run Strict and Optimize again — then compare sheet count and yield before you buy material.";
        }

        if (_lastYieldStrict != null && _lastYieldRipFirstShop == null)
        {
            return "Run Rip-first and Optimize again — column packing sometimes drops a sheet on this mix.";
        }

        // The last run was Rip-first, yet Strict used fewer sheets. For example, Strict 3 versus
        // Rip-first 4 names both counts.
        if (_lastSheetLayoutWorkflow == SheetCutWorkflow.RipFirstThenCrosscutShop
            && _lastSheetsRipFirstShop != null
            && _lastSheetsStrict != null
            && _lastSheetsStrict < _lastSheetsRipFirstShop)
        {
            return $"Strict used {_lastSheetsStrict} sheet(s) vs {_lastSheetsRipFirstShop} here — switch workflow to Strict and Optimize if that fits your cut plan.";
        }

        if (_lastSheetLayoutWorkflow == SheetCutWorkflow.StrictClearRipAndCrosscutPerSheet
            && _lastSheetsRipFirstShop != null
            && _lastSheetsStrict != null
            && _lastSheetsRipFirstShop < _lastSheetsStrict)
        {
            return $"Rip-first used {_lastSheetsRipFirstShop} sheet(s) vs {_lastSheetsStrict} here — try Rip-first if column rips work in your shop.";
        }

        return string.Empty;
    }

    private void RefreshSheetCutWorkflowGuidance()
    {
        SheetCutWorkflowRecommendation = BuildSheetCutWorkflowRecommendation();
    }

    private string BuildSheetCutWorkflowRecommendation()
    {
        // Parts with a zero or negative dimension are ignored, and quantity plays no part in the
        // heuristics below.
        var parts = Parts.Where(p => p.Width > 0d && p.Height > 0d).ToList();
        if (parts.Count == 0)
            return "Add parts, then run Optimize in each workflow and compare yield in Summary.";

        var areas = parts.Select(p => p.Width * p.Height).ToList();
        var maxArea = areas.Max();
        var minArea = areas.Min();
        var longEdge = parts.Max(p => Math.Max(p.Width, p.Height));
        var shortEdge = parts.Min(p => Math.Min(p.Width, p.Height));
        // Flooring at 1.0 keeps the large-panel threshold positive when the sheet size is zero or
        // unset.
        var sheetArea = Math.Max(1.0, SheetWidth * SheetHeight);
        // A part is "large" if it covers at least 22% of the sheet. On a 2440×1220 sheet
        // (2,976,800) the threshold is about 654,896, so an 800×900 part (720,000) qualifies.
        var hasLargePanels = parts.Any(p => (p.Width * p.Height) >= sheetArea * 0.22);
        // Needs at least 3 parts, and either the largest area more than 2.2× the smallest, or the
        // longest edge anywhere more than 2× the shortest edge anywhere.
        var hasMixedSizes = parts.Count >= 3 && (maxArea > minArea * 2.2 || longEdge > shortEdge * 2.0);

        // Checks run in order: mixed with large; mixed with at least 6 parts; mixed or at least 8
        // parts (which gives no text); large alone; otherwise empty.
        if (hasMixedSizes && hasLargePanels)
        {
            return "This mix (panels + narrow rips) often differs by mode — e.g. 1 sheet in Strict vs 2 in Rip-first.";
        }

        if (hasMixedSizes && parts.Count >= 6)
        {
            return "Mixed cabinet-size lists often nest tightest on CNC — but Strict or Rip-first may still win on sheet count for table-saw jobs.";
        }

        if (hasMixedSizes || parts.Count >= 8)
        {
            return string.Empty;
        }

        if (hasLargePanels)
        {
            return "Large panels — Strict is often shop-friendly; still run the other modes to check sheet count.";
        }

        return string.Empty;
    }

    private string BuildSheetWorkflowYieldComparisonText()
    {
        // Collects up to three per-mode segments, in the order Rip-first, Strict, CNC.
        var parts = new List<string>(3);
        if (_lastYieldRipFirstShop != null)
        {
            var rf = _lastSheetsRipFirstShop != null ? $" ({_lastSheetsRipFirstShop} sheet{(_lastSheetsRipFirstShop == 1 ? "" : "s")})" : string.Empty;
            // P1 formats a fraction as a percentage with one decimal, for example 0.823 as 82.3%.
            // The sheet count is appended only when recorded.
            parts.Add($"Rip-first {_lastYieldRipFirstShop:P1}{rf}");
        }

        if (_lastYieldStrict != null)
        {
            var st = _lastSheetsStrict != null ? $" ({_lastSheetsStrict} sheet{(_lastSheetsStrict == 1 ? "" : "s")})" : string.Empty;
            parts.Add($"Strict {_lastYieldStrict:P1}{st}");
        }

        if (_lastYieldCnc != null)
        {
            var cnc = _lastSheetsCnc != null ? $" ({_lastSheetsCnc} sheet{(_lastSheetsCnc == 1 ? "" : "s")})" : string.Empty;
            parts.Add($"CNC {_lastYieldCnc:P1}{cnc}");
        }

        if (parts.Count == 0)
            return string.Empty;

        var line = "Compare yield (last run per mode): " + string.Join(" · ", parts);

        if (_lastYieldRipFirstShop != null && _lastYieldStrict != null)
        {
            // The difference is in percentage points, and it is shown only at 0.4 or more. For
            // example, 0.823 − 0.801 gives 2.2, shown as "Rip-first +2.2% yield".
            var diff = (_lastYieldRipFirstShop.Value - _lastYieldStrict.Value) * 100.0;
            var extra = new List<string>(2);
            if (Math.Abs(diff) >= 0.4)
                extra.Add(diff > 0 ? $"Rip-first +{diff:0.#}% yield" : $"Strict +{-diff:0.#}% yield");
            if (_lastSheetsRipFirstShop != null && _lastSheetsStrict != null)
            {
                // A positive value means Rip-first used fewer sheets. For example, Strict 4 and
                // Rip-first 3 give "Rip-first uses 1 fewer sheet".
                var sheetDiff = _lastSheetsStrict.Value - _lastSheetsRipFirstShop.Value;
                if (sheetDiff > 0)
                    extra.Add($"Rip-first uses {sheetDiff} fewer sheet{(sheetDiff == 1 ? "" : "s")}");
                else if (sheetDiff < 0)
                    extra.Add($"Strict uses {-sheetDiff} fewer sheet{(sheetDiff == -1 ? "" : "s")}");
            }

            if (extra.Count > 0)
                line += " — " + string.Join("; ", extra);
        }
        else
        {
            // Reached when Rip-first or Strict lacks a yield, for example after only a CNC run.
            line += " — run the other workflow(s) above and Optimize again to compare.";
        }

        return line;
    }

    public QuareTro.Core.SolidPanelGlueUpPlanner.SolidPanelGlueUpPlan SolidPanelGlueUpPlan => _solidPanelGlueUpPlan;

    /// <summary>
    /// True when the current glue-up plan has at least one panel summary.
    /// </summary>
    public bool HasSolidPanelGlueUp => SolidPanelGlueUpPlan.PanelSummaries.Count > 0;

    #region Host project import

    /// <summary>Loads the kitchen project's sheet parts into the Parts list, replacing the existing rows unless <paramref name="replaceExisting"/> is false. Rows with no quantity or size are skipped.</summary>
    public void ImportHostProjectParts(System.Collections.Generic.IReadOnlyList<HostProjectPartRow> parts, bool replaceExisting = true)
    {
        // Replacing clears the list and layout state first. Appending an empty list returns before
        // the filter or status is touched.
        if (replaceExisting)
            ClearPartsListAndLayoutState();
        else if (parts.Count == 0)
            return;
        // The filter is reset on every import that proceeds, so the scope summary afterward counts
        // all parts.
        MaterialNameFilter = string.Empty;
        var countBefore = Parts.Count;
        foreach (var p in parts)
        {
            // Rows with a non-positive quantity, width or height are skipped silently.
            if (p.Quantity <= 0 || p.Width <= 0 || p.Height <= 0) continue;
            Parts.Add(new PartRow
            {
                Name = p.Name,
                PartGroupTag = p.PartGroupTag,
                Width = p.Width,
                Height = p.Height,
                Quantity = p.Quantity,
                Material = p.Material ?? string.Empty
            });
        }
        // Counts only rows actually added. If every row was skipped, the "No sheet parts" message
        // shows even though replace may have cleared the list.
        var added = Parts.Count - countBefore;
        StatusMessage = added > 0
            ? $"Loaded {added} sheet part(s) from kitchen project."
            : "No sheet parts in kitchen project.";
        ImportStatusLevel = 0;
        ImportStatusBannerText = string.Empty;
        OnPropertyChanged(nameof(MaterialScopeMatchSummary));
        ClearPartsGridCommand.NotifyCanExecuteChanged();
    }

    #endregion

    /// <summary>
    /// Call when optimization starts or ends so the three commands re-evaluate CanExecute and the
    /// busy flag re-binds.
    /// </summary>
    private void RefreshOptimizationBusyState()
    {
        RunOptimizationCommand.NotifyCanExecuteChanged();
        OptimizeSolidWoodCommand.NotifyCanExecuteChanged();
        ClearPartsGridCommand.NotifyCanExecuteChanged();
        OnPropertyChanged(nameof(IsOptimizationWorkRunning));
    }

    /// <summary>
    /// Outside combined-room mode, or while preferences are loading, only the planner is notified.
    /// The pending-drag flag is left as it is.
    /// </summary>
    private void OnCoverageSecondRectFieldChanged()
    {
        if (!IsCombinedRoom || _isLoadingUiPreferences)
        {
            NotifyCoveragePlannerChanged();
            return;
        }

        // A manual edit of the dimensions clears any stale pending drag.
        _hasPendingCombinedRoomDrag = false;
        NotifyCoveragePlannerChanged();
    }


    private void RefreshLicenseBanner()
    {
        // Replaces the summary with the current text from the licensing singleton each time it is
        // called.
        LicenseStatusSummary = Services.Licensing.LicenseService.Instance.GetStatusUiText();
    }
}
