/*
 * Holds the main view model's commands for the help dialogs, the sliding-saw settings and license
 * dialogs, the parts-grid layout preferences, the quick-start card and the guided demo, plus the
 * material checks done before an optimization run. The dialog commands open modal windows, copy
 * accepted values into view-model fields and call SaveUiPreferences. The quick-start and
 * guided-demo commands only move step indexes and visibility flags, except that demo steps also
 * edit Parts, the job settings and the active tab. ValidateMaterialAssignments flags rows and
 * throws InvalidOperationException with user-facing text. ShowOptimizationBlockedDialog turns
 * exactly that exception type into a warning box whose title depends on the message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using QuareTro;
using QuareTro.Wpf.Services.Licensing;
using QuareTro.Wpf.Views;

namespace QuareTro.Wpf.ViewModels
{
    public partial class MainViewModel : ObservableObject
    {
        [RelayCommand]
        private void OpenSlidingSawConfig()
        {
            // Picks the window the user is working in as the owner, falling back to the main
            // window; both lookups yield null when there is no current Application.
            var owner = Application.Current?.Windows.OfType<Window>().FirstOrDefault(w => w.IsActive)
                        ?? Application.Current?.MainWindow;
            var dlg = new SlidingSawConfigWindow { Owner = owner };
            // Seeds the dialog with the values kept in the view-model fields, so it reopens
            // showing the last saved kerf, edge trim, notes and photo path.
            dlg.ApplyStoredPreferences(_slidingSawKerfInches, _slidingSawEdgeTrimInches, _slidingSawNotes,
                _slidingSawPhotoPath);
            // ShowDialog returns a nullable bool, so only an explicit true saves anything; a false
            // or null result leaves all four fields as they were.
            if (dlg.ShowDialog() == true)
            {
                _slidingSawKerfInches = dlg.Kerf;
                _slidingSawEdgeTrimInches = dlg.EdgeTrim;
                _slidingSawNotes = dlg.Notes;
                // A blank or whitespace path is stored as null, so "no photo" has a single
                // representation in the saved preferences.
                _slidingSawPhotoPath = string.IsNullOrWhiteSpace(dlg.ImagePath) ? null : dlg.ImagePath;
                // Runs after all four fields are assigned, so one save writes the complete updated
                // set.
                SaveUiPreferences();

                MessageBox.Show(
                    "Sliding Tablesaws settings saved. Notes, kerf, and edge trim are stored locally and reopen with this dialog.",
                    "Sliding Tablesaws",
                    MessageBoxButton.OK,
                    MessageBoxImage.Information);
            }
        }

        [RelayCommand]
        private void OpenLicenseActivation()
        {
            // Initialize is called each time the command runs, before the activation window is
            // created.
            LicenseService.Instance.Initialize();
            var owner = Application.Current?.MainWindow;
            var win = new ActivationWindow(showFreeTrialButton: false) { Owner = owner };
            win.ShowDialog();
            // The dialog result is ignored, so the banner refreshes whether the user activated,
            // cancelled or closed the window.
            RefreshLicenseBanner();
        }

        /// <summary>
        /// Returns the stored key list as is, which is null until an order has been persisted or
        /// loaded.
        /// </summary>
        public IReadOnlyList<string>? GetPersistedPartsGridColumnOrder() => _partsGridColumnKeys;

        public void PersistPartsGridColumnOrder(IReadOnlyList<string> orderedKeys)
        {
            // An order rejected by PartsGridColumnIds.IsValidOrder is dropped silently: the
            // previous order stays and nothing is saved.
            if (!PartsGridColumnIds.IsValidOrder(orderedKeys))
                return;
            // ToList makes a new list, so later changes to the caller's collection do not alter
            // the stored order.
            _partsGridColumnKeys = orderedKeys.ToList();
            SaveUiPreferences();
        }

        /// <summary>
        /// Returns the stored width map as is; it is null until widths have been persisted or
        /// loaded.
        /// </summary>
        public IReadOnlyDictionary<string, double>? GetPersistedPartsGridColumnWidths() => _partsGridColumnWidths;

        public void PersistPartsGridColumnWidths(IReadOnlyDictionary<string, double> widths)
        {
            // Width maps that fail IsValidWidths are ignored without saving, mirroring the
            // column-order guard above.
            if (!PartsGridColumnIds.IsValidWidths(widths))
                return;
            // Copied into a new dictionary with an ordinal comparer, so lookups are case-sensitive
            // and "Name" and "name" count as different column keys.
            _partsGridColumnWidths = widths.ToDictionary(kvp => kvp.Key, kvp => kvp.Value, StringComparer.Ordinal);
            SaveUiPreferences();
        }

        [RelayCommand]
        private void ShowMaterialScopeHelp()
        {
            // Only this help dialog passes a fourth argument, an image file name shown with the
            // text; the other help commands pass just owner, title and body.
            InfoDialog.Show(
                Application.Current?.MainWindow,
                "Assigning Materials to Your Cutting List",
                "This guide explains how to assign wood or sheet types to groups of parts without changing " +
                "them one row at a time.\n\n" +
                "HOW IT WORKS\n" +
                "Two steps:\n" +
                "  1. Choose which parts — shortcut buttons or the \"or name contains:\" box.\n" +
                "  2. Click Apply on a material row in the Sheet Stock or Solid Wood tab above.\n" +
                "Shortcuts and the text box only pick which parts get the material. They never add rows " +
                "and never change Name, width, length, or quantity — only Material.\n" +
                "• Match is case-insensitive on Name. Typing shelf finds Shelf or Adjustable Shelf.\n" +
                "• Empty box: the next Apply targets every row.\n" +
                "• Read the live counter under the buttons before you click.\n\n" +
                "STEP-BY-STEP EXAMPLE (16-PART SAMPLE LIST)\n" +
                "Built-in demo: 16 rows (default Hard Maple) — side rails, shelves, back slat, drawer parts, etc.\n" +
                "1. Carcase sides — Click Sides (box fills side). Counter: 4 of 16. Click Apply.\n" +
                "2. Shelving — Click Shelves (shelf). Counter: 4 of 16. Click Apply on another row.\n" +
                "3. Cabinet back — Click Back (back). Counter: 1 of 16. Click Apply.\n" +
                "4. Drawers — Type drawer. Counter: 4 of 16. Click Apply.\n" +
                "5. Whole list — Click All parts (box clears). Counter: all 16. Next Apply hits every row.\n" +
                "Tip: Drawer side matches both side and drawer — pick the group you want each time.\n\n" +
                "AUTOMATIC SHEET SIZE AND NOMINAL THICKNESS\n" +
                "Apply also updates job stock settings (see the status line at the bottom):\n" +
                "• Sheet Stock tab — sheet width × height from the material row you clicked.\n" +
                "• Solid Wood tab — nominal thickness from the Thick column when greater than zero.\n" +
                "Kerf and edge trim come from Settings → Sheet stock, not the material row.\n\n" +
                "TROUBLESHOOTING\n" +
                "Nothing changed — Status says \"No parts matched\": spelling or try a shorter word. Blank Name rows are skipped. Wrong tab: sheet Apply does not set board thickness.\n" +
                "Wrong rows changed — Substring match is literal (back also matches Back rail). Pick a different group (Sides → Shelves) before the next material.\n" +
                "Wrong material — Your part selection stays the same; click Apply on the correct row.\n" +
                "Layout unchanged — Apply does not run Optimize. Re-run Optimize when done assigning.\n" +
                "Sheet size vs thickness — Use the tab that matches your workflow.\n" +
                "No \"Nominal thickness set to…\" — Thick column is 0 on that library row.\n" +
                "Unexpected matches — Match is anywhere in Name, not whole words.\n" +
                "Typed material by hand — Manual entry does not set sheet size or thickness.\n" +
                "Forgot to change the group — The word in the box stays until you pick another shortcut.\n" +
                "Quantity — One grid row counts as one line; counter is rows, not total pieces.\n" +
                "After import — Use shortcuts or keywords, then Apply per group as above.",
                "materials-quick-apply.png");
        }

        [RelayCommand]
        private void ShowSheetCutWorkflowHelp()
        {
            // Static help text only; this command reads and changes no view-model state.
            InfoDialog.Show(
                Application.Current?.MainWindow,
                "Sheet cut workflow",
                "SHEET CUT WORKFLOW\n\n" +
                "Three modes — pick by how you will actually cut the sheet:\n\n" +
                "  Rip-first — vertical COLUMN strips (full-length rips), then crosscuts\n" +
                "              within each strip. Best for table-saw rip-then-cross work.\n" +
                "  Strict — guillotine packing; clearer rip + crosscut paths when geometry\n" +
                "           allows. Sheet count varies by mix (sometimes fewer than Rip-first).\n" +
                "  CNC nest — dense packing for cabinet parts on a CNC router.\n" +
                "             No rip/cross lane rules. Choose a router bit for nest spacing.\n\n" +
                "Tip: Run Optimize in Rip-first, Strict, and CNC nest (when applicable) — sheet count and yield often differ; pick the layout that matches how you will cut.\n" +
                "Mixed cabinet-size lists often nest tightest on CNC — but Strict or Rip-first\n" +
                "may still win on sheet count for table-saw jobs.\n\n" +
                "Modes keep their own layout (no silent swap). Compare yield on the Layout\n" +
                "and Summary tabs after each run. Full CNC guide: Help → CNC nest.");
        }

        [RelayCommand]
        private void ShowCncNestHelp()
        {
            // Shows fixed text about the CNC nest mode; the gap rule it describes is bit diameter
            // plus extra clearance.
            InfoDialog.Show(
                Application.Current?.MainWindow,
                "CNC nest (cabinet parts)",
                "CNC NEST — WHAT IT IS\n\n" +
                "A packing mode for cabinet and panel parts you will cut on a CNC router.\n" +
                "It fits parts tightly on each sheet. It does not use table-saw rip or\n" +
                "crosscut rules (no green cut lines on the layout).\n\n" +
                "QUICK START\n" +
                "1. On the Parts screen, set Sheet cut workflow to CNC nest.\n" +
                "2. Pick your Router bit (1/4\" compression is a common default).\n" +
                "3. Optional: Settings → CNC router & nesting → Extra clearance.\n" +
                "4. Mark grain on face parts that must not rotate; click Optimize.\n" +
                "5. Check the Layout tab for sheet count, yield, and part positions.\n\n" +
                "GAP BETWEEN PARTS\n" +
                "• Gap = bit diameter + extra clearance (if any).\n" +
                "• Table-saw Kerf (in Sheet stock settings) is separate — CNC uses the\n" +
                "  router bit, not the blade kerf.\n\n" +
                "WHAT QUARETRO DOES NOT DO (YET)\n" +
                "• No G-code, toolpaths, or machine control.\n" +
                "• Print or use the layout as your nest plan, then build toolpaths in\n" +
                "  VCarve, Fusion, Aspire, ShopBot, or your usual CAM program.\n\n" +
                "More detail: Help → CNC nest (cabinet parts).");
        }

        [RelayCommand]
        private void ShowCoveragePlannerHelp()
        {
            // Displays the coverage planner guide; like the other help commands it has no side
            // effects beyond the dialog.
            InfoDialog.Show(
                Application.Current?.MainWindow,
                "Coverage Planner (Beta)",
                "COVERAGE PLANNER (BETA)\n\n" +
                "A quick buy-list helper for flooring, underlayment, and similar sheet goods " +
                "on a flat floor — not for cabinet cutlists.\n\n" +
                "QUICK STEPS\n" +
                "1. Settings tab → pick Coverage Planner.\n" +
                "2. Choose room shape (rectangle, L-shape, or two-rectangle combine).\n" +
                "3. Enter room length and width in feet; add notch or Rect B fields if needed.\n" +
                "4. Enter material piece length and width (inches or mm per your display mode).\n" +
                "5. Set waste %, price per piece, and run direction (lengthwise / widthwise).\n" +
                "6. Read piece count, cost, room footprint preview, and course strips.\n\n" +
                "ROOM SHAPES\n" +
                "• Rectangle — course × pieces-per-course math; placement preview shows each run.\n" +
                "• L-shape — area-based piece count; notch width/depth cut the corner.\n" +
                "• Two-rectangle combine — drag blue Rect B to move/resize; Finalize saves   to the fields. Area-based count for the combined footprint.\n\n" +
                "PREVIEW COLORS\n" +
                "• Blue — full material piece.\n" +
                "• Orange — end cut along a course, or piece trimmed to the room boundary.\n\n" +
                "More detail: Help → Coverage Planner (Beta).");
        }

        [RelayCommand]
        private void ShowRouterBitHelp()
        {
            // Fixed text repeating the nest spacing rule: bit diameter plus Extra clearance, with
            // table-saw kerf kept separate.
            InfoDialog.Show(
                Application.Current?.MainWindow,
                "Router bits & nest spacing",
                "ROUTER BIT → NEST SPACING\n\n" +
                "When Sheet cut workflow is CNC nest:\n\n" +
                "  Nest spacing = bit diameter + Extra clearance (Settings).\n\n" +
                "• Pick the bit you will run in CAM (1/4\" compression is a common default).\n" +
                "• Add Extra clearance (often 0–0.05\") for vacuum hold-down or tear-out.\n" +
                "• Table-saw Kerf is separate — CNC does not overwrite it.\n\n" +
                "QuareTro nests parts only — it does not generate G-code. After Optimize,\n" +
                "use the Layout in CAM to cut toolpaths for your machine.\n\n" +
                "Add custom sizes in Settings → CNC router & nesting. Full guide: Help →\n" +
                "Router bits & nest spacing."
        );
        }

        [RelayCommand]
        private void ShowSheetSizeOrientationHelp()
        {
            // Explains why Sheet W and Sheet H are not interchangeable; nothing is changed by
            // showing it.
            InfoDialog.Show(
                Application.Current?.MainWindow,
                "Sheet width vs height",
                "QuareTro treats Sheet W and Sheet H as fixed axes — they are not\n" +
                "interchangeable labels for the same rectangle.\n\n" +
                "STANDARD 4×8 PLYWOOD\n" +
                "  • Sheet W = 48″ (short edge — across the sheet on most table saws)\n" +
                "  • Sheet H = 96″ (long factory edge; face grain usually runs this way)\n" +
                "  • Settings → Grain on sheet → Long side (96″ on 4×8) matches this.\n\n" +
                "IF YOU REVERSE THEM (96 × 48)\n" +
                "  • Same area, but the optimizer sees the stock rotated 90°.\n" +
                "  • Nesting, rip lanes, yield, and trim rules can all change.\n" +
                "  • Grain on sheet follows the larger W or H you typed — update that\n" +
                "    setting if you flip the sheet dimensions.\n\n" +
                "PARTS ARE SEPARATE\n" +
                "  • Reversing sheet size does not swap part width and length.\n" +
                "  • Settings → \"Length then Width\" only changes how you type parts.\n\n" +
                "LAYOUT DISPLAY\n" +
                "  • Portrait stock (H > W, e.g. 48×96) may draw with the long edge\n" +
                "    horizontal on screen for readability. Optimization still uses the\n" +
                "    W and H values from the material row.\n\n" +
                "TIP: Match Sheet W/H to how the sheet sits at your saw, then click Apply\n" +
                "and re-run Optimize after any change.");
        }

        [RelayCommand]
        private void ShowEdgeTrimHelp()
        {
            // Plain-text edge trim guide with no image and no state change.
            InfoDialog.Show(
                Application.Current?.MainWindow,
                "Edge trim",
                "Trim is the sacrificial perimeter allowance you leave so you\n" +
                "can make an initial \"clean-up\" cut and establish a straight,\n" +
                "square reference edge. It also absorbs real-world\n" +
                "variability—rough or damaged factory edges, slight\n" +
                "out-of-square sheets, blade deflection, and tear-out—so your\n" +
                "finished parts can still be cut to final size.\n" +
                "Applies to: Contractor table saws, track saws, sliding table\n" +
                "saws—any process where you first true an edge and then\n" +
                "measure/cut parts from that reference.\n" +
                "Typical allowance: A common starting point is 1/4 in (6 mm)\n" +
                "of trim on the edges you plan to true first (adjust to your\n" +
                "saw, blade, and material). Keep in mind that increasing trim\n" +
                "improves cleanup margin, but it also uses more sheets which\n" +
                "can reduce overall yield.");
        }

        [RelayCommand]
        private void SaveSolidWoodSettings()
        {
            // Saves first and then sets the hint, so the confirmation text appears only once
            // SaveUiPreferences has returned without throwing.
            SaveUiPreferences();
            SolidWoodSettingsSaveHint =
                "Saved — solid wood settings are remembered for your next session.";
        }

        [RelayCommand]
        private void ShowPanelModeHelp()
        {
            // Help for the Panel mode flag that TogglePanelMode flips; it explains OFF (natural
            // rip widths) versus ON (preferred width list).
            InfoDialog.Show(
                Application.Current?.MainWindow,
                "Panel mode (solid wood)",
                "Panel mode applies to SOLID WOOD jobs (boards, not plywood). It only changes which nominal board width the optimizer plans for each part.\n\n" +
                "QUICK DECISION\n" +
                "• Mixed cabinet, lots of narrow rips — OFF\n" +
                "• Wide glued panels from 6\"/8\" stock — ON\n\n" +
                "OFF — natural rip widths\n" +
                "• Each part uses stock close to its own rip width (plus Extra width).\n" +
                "• Best for rails, stiles, trim, drawer parts, and face-frame work.\n\n" +
                "ON — preferred width list (glue-up workflow)\n" +
                "• Each part maps to the next width on your list (Settings → Solid wood → Additional stock widths, e.g. 3,4,5,6,8).\n" +
                "• Best when you glue wide panels from standard board widths.\n" +
                "• Does not count glue-up labor — only picks a wider nominal board.\n\n" +
                "TIP\n" +
                "• Output too wide on a normal job? Turn Panel mode OFF, set Extra width near 0 for a test run, then re-optimize.");
        }

        /// <summary>Flips panel mode off↔on.</summary>
        [RelayCommand]
        private void TogglePanelMode()
        {
            UsePreferredSolidStockWidths = !UsePreferredSolidStockWidths;
        }

        // Case-insensitive substring match on Name. Empty filter matches every row.
        // Rows without a Name are treated as un-matchable so the shortcut scope doesn't
        // silently swallow a blank partial row the user is still filling in.
        private static bool PartMatchesScope(PartRow? row, string filter)
        {
            if (row == null) return false;
            // The filter is tested before the name, so an empty filter matches rows with a blank
            // Name too; blank names are excluded only when a word is typed.
            if (string.IsNullOrWhiteSpace(filter)) return true;

            // Both sides are trimmed and lower-cased; for example, a row named "Adjustable Shelf"
            // becomes "adjustable shelf" and matches the filter " Shelf ".
            var name = row.Name?.Trim().ToLowerInvariant() ?? string.Empty;
            if (name.Length == 0) return false;

            var needle = filter.Trim().ToLowerInvariant();
            return name.Contains(needle);
        }

        [RelayCommand]
        private void QuickStartBack()
        {
            // Back stops at step 0 and goes no lower; there is no upper bound to check when moving
            // backwards.
            if (QuickStartStepIndex > 0)
                QuickStartStepIndex--;
        }

        [RelayCommand]
        private void QuickStartNext()
        {
            // While the path picker is showing, Next defaults to the tour if no path was chosen,
            // then jumps straight to step 1 instead of incrementing.
            if (QuickStartIsPickingPath)
            {
                if (QuickStartPath == QuickStartPathPicker)
                    QuickStartPath = QuickStartPathTour;
                QuickStartStepIndex = 1;
                return;
            }

            // At or past the last step, Next closes the card instead of advancing. For example,
            // with QuickStartTotalSteps of 5, Next at index 5 hides it, and Next at index 4 moves
            // to 5.
            if (QuickStartStepIndex >= QuickStartTotalSteps)
            {
                ShowQuickStart = false;
                return;
            }

            QuickStartStepIndex++;
        }

        [RelayCommand]
        private void HideQuickStart() => ShowQuickStart = false;

        [RelayCommand]
        private void RestartQuickStart()
        {
            // The path is cleared at step 0, so the picker shows again, and the first tab
            // is selected.
            ShowQuickStart = true;
            QuickStartPath = QuickStartPathPicker;
            QuickStartStepIndex = 0;
            ActiveTabIndex = TabOptimization;
        }

        [RelayCommand]
        private void ChooseQuickStartTour()
        {
            // Each Choose command sets its path and goes to step 1 directly, skipping step 0,
            // which belongs to the picker.
            QuickStartPath = QuickStartPathTour;
            QuickStartStepIndex = 1;
        }

        [RelayCommand]
        private void ChooseQuickStartSheet()
        {
            // Same pattern as the tour choice, but selects the sheet-goods path.
            QuickStartPath = QuickStartPathSheet;
            QuickStartStepIndex = 1;
        }

        [RelayCommand]
        private void ChooseQuickStartSolid()
        {
            // Same pattern again, selecting the solid-wood path.
            QuickStartPath = QuickStartPathSolid;
            QuickStartStepIndex = 1;
        }

        [RelayCommand]
        private void ChangeQuickStartPath()
        {
            // Going back to step 0 with no path returns to the path picker without hiding the quick
            // start.
            QuickStartPath = QuickStartPathPicker;
            QuickStartStepIndex = 0;
        }

        [RelayCommand]
        private void StartGuidedDemo()
        {
            // Hides the quick-start card and the first-success checkpoint so they do not stay
            // visible alongside the demo card.
            ShowQuickStart = false;
            ShowFirstSuccessCheckpoint = false;
            // Replaces the current parts list and job settings with the demo job before the first
            // step card appears.
            LoadDemoParts();
            // The index is reset before the card is shown, so a restarted demo opens on the first
            // step rather than where the last run stopped.
            GuidedDemoStepIndex = 0;
            ShowGuidedDemo = true;
            StatusMessage = "Guided demo started. Follow the step card and click Next as you go.";
        }

        [RelayCommand]
        private void GuidedDemoBack()
        {
            if (GuidedDemoStepIndex > 0)
                GuidedDemoStepIndex--;
        }

        [RelayCommand]
        private void GuidedDemoNext()
        {
            // Index 8 is the final card: Next there ends the demo. Otherwise the action for the
            // step being left runs first, and then the index advances. For example, Next on step 3
            // applies materials and then shows step 4.
            if (GuidedDemoStepIndex >= 8)
            {
                ShowGuidedDemo = false;
                StatusMessage = "Guided demo complete. You can now run your own job or import your own list.";
                return;
            }

            // Steps 0 and 5 map to no action in RunGuidedDemoStepAction, so Next on those cards
            // only advances.
            RunGuidedDemoStepAction(GuidedDemoStepIndex);
            GuidedDemoStepIndex++;
        }

        [RelayCommand]
        private void DismissGuidedDemo()
        {
            // Dismissing only hides the card; the demo parts and settings stay loaded.
            ShowGuidedDemo = false;
            StatusMessage = "Guided demo dismissed. Restart anytime: Guided Demo (3–5 min).";
        }

        [RelayCommand]
        private void DismissFirstSuccessCheckpoint()
        {
            ShowFirstSuccessCheckpoint = false;
        }

        private void LoadDemoParts()
        {
            // Existing rows are removed without confirmation, so any unsaved list in the grid is
            // discarded when the demo starts.
            Parts.Clear();
            var demo = new List<PartRow>
            {
                new PartRow { Name = "Side Panel", Width = 23.5, Height = 34.5, Quantity = 2, Material = "Baltic Birch" },
                new PartRow { Name = "Bottom Panel", Width = 23, Height = 22, Quantity = 1, Material = "Baltic Birch" },
                new PartRow { Name = "Top Rail", Width = 4, Height = 22, Quantity = 2, Material = "Baltic Birch" },
                new PartRow { Name = "Shelf", Width = 21.5, Height = 22, Quantity = 2, Material = "Baltic Birch" },
                new PartRow { Name = "Back Panel", Width = 22.75, Height = 33.5, Quantity = 1, Material = "Birch Sheet" },
                new PartRow { Name = "Drawer Front", Width = 5, Height = 18, Quantity = 2, Material = "Birch Sheet" },
                new PartRow { Name = "Toe Kick", Width = 4, Height = 30, Quantity = 1, Material = "Birch Sheet" },
            };

            // Rows are added to the existing collection instead of a new one being assigned, so
            // anything holding the Parts reference sees the demo rows.
            foreach (var row in demo)
                Parts.Add(row);

            // Job settings are set to a 48 by 96 sheet, 0.125 kerf, 0.25 edge trim, strict
            // workflow with rotation allowed, and the optimization tab is shown.
            SheetWidth = 48;
            SheetHeight = 96;
            Kerf = 0.125;
            EdgeTrim = 0.25;
            SheetCutWorkflow = SheetCutWorkflow.StrictClearRipAndCrosscutPerSheet;
            AllowRotation = true;
            ActiveTabIndex = TabOptimization;
        }

        private void RunGuidedDemoStepAction(int stepIndex)
        {
            switch (stepIndex)
            {
                // Leaving step 1 edits a few sample values live so the user sees cells change.
                case 1:
                    ApplyGuidedDemoEdits();
                    break;
                // The filter set when leaving step 2 is what ApplyGuidedDemoMaterials reads when
                // leaving step 3, so these two steps must stay in this order. With the demo list,
                // "shelf" matches only the "Shelf" row.
                case 2:
                    MaterialNameFilter = "shelf";
                    StatusMessage = "Guided demo: next Apply will only change parts whose name contains 'shelf'.";
                    break;
                case 3:
                    ApplyGuidedDemoMaterials();
                    break;
                // The task is discarded, so Next returns and the step advances without waiting for
                // the optimization to finish.
                case 4:
                    _ = RunOptimizationAsync();
                    break;
                // Step 5 intentionally has no action; its card is informational.
                case 5:
                    break;
                case 6:
                    ActiveTabIndex = TabSettings;
                    StatusMessage = "Guided demo: solid setup is in Settings. Panel mode and allowances are shown here.";
                    break;
                // Returns to the optimization tab before starting the solid-wood run, again
                // without awaiting it.
                case 7:
                    ActiveTabIndex = TabOptimization;
                    _ = OptimizeSolidWoodAsync();
                    break;
            }
        }

        private void ApplyGuidedDemoEdits()
        {
            // An empty list leaves the step with nothing to edit, and no status message is set.
            if (Parts.Count == 0)
                return;

            // Clears old highlights so only the rows changed by this step show as modified.
            ClearDemoModifiedFlags();

            var first = Parts[0];
            // Adds one to the quantity with a floor of 1. In the demo list, Side Panel goes from 2
            // to 3; a quantity of -5 would become 1.
            first.Quantity = Math.Max(1, first.Quantity + 1);
            first.IsDemoModified = true;

            if (Parts.Count > 1)
            {
                var second = Parts[1];
                // Width shrinks by 0.5 with a floor of 1, so Bottom Panel goes from 23 to 22.5 in
                // the demo list.
                second.Width = Math.Max(1, second.Width - 0.5);
                second.IsDemoModified = true;
            }

            // Parts[3] is the fourth row, so at least four rows are needed. In the demo list that
            // row is Shelf, whose height goes from 22 to 22.75.
            if (Parts.Count > 3)
            {
                var third = Parts[3];
                third.Height = Math.Max(1, third.Height + 0.75);
                third.IsDemoModified = true;
            }

            StatusMessage = "Guided demo updated sample values: quantity and sizes were edited live.";
        }

        private void ApplyGuidedDemoMaterials()
        {
            // Prefers a Hard Maple entry, then Baltic Birch, then the first library entry,
            // matching by case-insensitive substring of the display name.
            var demoMaterial = MaterialLibrary.FirstOrDefault(m => m.DisplayName.Contains("Hard Maple", StringComparison.OrdinalIgnoreCase))
                               ?? MaterialLibrary.FirstOrDefault(m => m.DisplayName.Contains("Baltic Birch", StringComparison.OrdinalIgnoreCase))
                               ?? MaterialLibrary.FirstOrDefault();

            // With an empty library the step does nothing, and the existing modified flags are
            // left in place.
            if (demoMaterial == null)
                return;

            ClearDemoModifiedFlags();
            foreach (var row in Parts)
            {
                // Uses the same scope rule as the materials shortcuts; an empty MaterialNameFilter
                // assigns the material to every row.
                if (!PartMatchesScope(row, MaterialNameFilter))
                    continue;
                row.Material = demoMaterial.DisplayName;
                row.IsDemoModified = true;
            }

            StatusMessage = $"Guided demo applied material '{demoMaterial.DisplayName}' to filtered rows.";
        }

        private void ClearDemoModifiedFlags()
        {
            foreach (var row in Parts)
                row.IsDemoModified = false;
        }

        /// <summary>
        /// A row counts as real input only with a non-blank Name and a positive width, height and
        /// quantity. Half-filled or zero-sized rows are skipped by the material checks rather than
        /// reported.
        /// </summary>
        private static bool IsValidInputRow(PartRow? row)
        {
            if (row is null)
                return false;

            return !string.IsNullOrWhiteSpace(row.Name) &&
                   row.Width > 0 &&
                   row.Height > 0 &&
                   row.Quantity > 0;
        }

        private static void ShowOptimizationBlockedDialog(Exception ex, bool solidRun)
        {
            // Only InvalidOperationException produces a dialog; any other exception type returns
            // here without showing anything.
            if (ex is not InvalidOperationException)
                return;

            var message = ex.Message;
            // Messages from the wrong-button checks in ValidateOptimizerMatchesMaterialType
            // contain "Wrong button" and get their own title; other messages get a title chosen by
            // solidRun.
            var title = message.Contains("Wrong button", StringComparison.OrdinalIgnoreCase)
                ? "Wrong Optimize button"
                : solidRun ? "Can't run solid optimization" : "Can't run sheet optimization";
            MessageBox.Show(message, title, MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        private void ValidateMaterialAssignments(bool solidRun)
        {
            // Warnings are cleared on every row, valid or not, so flags from a previous run do not
            // linger.
            foreach (var r in Parts)
                r.HasMaterialWarning = false;

            var candidateRows = Parts.Where(IsValidInputRow).ToList();
            // With no valid rows there is nothing to check, so the method returns without error
            // and the later checks are skipped.
            if (candidateRows.Count == 0)
                return;

            // Only valid rows with a blank material are reported. Each one is flagged first, so
            // the grid can mark the rows even though the run is stopped by the throw.
            var missing = candidateRows.Where(r => string.IsNullOrWhiteSpace(r.Material)).ToList();
            if (missing.Count > 0)
            {
                foreach (var r in missing)
                    r.HasMaterialWarning = true;

                // Lists at most six names; with 8 rows missing, the message shows six names
                // followed by ", ..." and the count 8. The null-forgiving Name is safe because
                // IsValidInputRow required a non-blank name.
                var names = string.Join(", ", missing.Take(6).Select(r => r.Name!.Trim()));
                if (missing.Count > 6)
                    names += ", ...";
                var prefix = solidRun
                    ? "Solid optimization requires species/material on every valid part row."
                    : "Sheet optimization requires a material label on every valid part row (species detail can be optional).";
                throw new InvalidOperationException(
                    $"{prefix} Missing material on {missing.Count} row(s): {names}");
            }

            // The type check runs only once every valid row has a material, and the sheet-stock
            // input check applies only to sheet runs.
            ValidateOptimizerMatchesMaterialType(solidRun, candidateRows);

            if (!solidRun)
                ValidateSheetStockJobInputs(candidateRows);
        }

        private static bool IsSolidWoodLibraryMaterial(MaterialOptionRow mat)
        {
            // Any library category containing "Solid", ignoring case, counts as solid wood; every
            // other category is treated as sheet stock.
            return mat.Category.Contains("Solid", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Prevents running the sheet optimizer on solid-wood parts
        /// and prevents the brown solid button on plywood parts.
        /// </summary>
        private void ValidateOptimizerMatchesMaterialType(
            bool solidRun,
            IReadOnlyCollection<PartRow> candidateRows)
        {
            // Builds a case-insensitive lookup keyed by trimmed display name; blank names are
            // skipped and, for duplicate names, the first entry wins.
            var materialByName = MaterialLibrary
                .Where(m => !string.IsNullOrWhiteSpace(m.DisplayName))
                .GroupBy(m => m.DisplayName.Trim(), StringComparer.OrdinalIgnoreCase)
                .ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase);

            var solidNames = new List<string>();
            var sheetNames = new List<string>();

            // Each distinct material name is classified once, ignoring case and surrounding
            // spaces.
            foreach (var name in candidateRows
                         .Select(r => r.Material?.Trim() ?? string.Empty)
                         .Where(s => s.Length > 0)
                         .Distinct(StringComparer.OrdinalIgnoreCase))
            {
                // Names not found in the library, such as hand-typed materials, are neither solid
                // nor sheet and never block a run.
                if (!materialByName.TryGetValue(name, out var mat))
                    continue;

                if (IsSolidWoodLibraryMaterial(mat))
                    solidNames.Add(name);
                else
                    sheetNames.Add(name);
            }

            // If no part uses a library material, there is nothing to compare and both optimizers
            // are allowed.
            if (solidNames.Count == 0 && sheetNames.Count == 0)
                return;

            // A sheet run is blocked only when every recognised material is solid. A mix such as
            // Hard Maple plus Baltic Birch passes both checks.
            if (!solidRun && solidNames.Count > 0 && sheetNames.Count == 0)
            {
                var sample = string.Join(", ", solidNames.Take(4));
                // The sample lists up to four names and adds ", ..." when there are more.
                if (solidNames.Count > 4) sample += ", ...";
                throw new InvalidOperationException(
                    "Solid wood job — you hit sheet Optimize (blue). Wrong button.\n\n" +
                    "Use Optimize Solid Wood (brown SOLID WOOD / BOARDS).\n\n" +
                    $"Parts are tagged: {sample}");
            }

            // Mirror of the check above: a solid run is blocked only when every recognised
            // material is sheet stock.
            if (solidRun && sheetNames.Count > 0 && solidNames.Count == 0)
            {
                var sample = string.Join(", ", sheetNames.Take(4));
                if (sheetNames.Count > 4) sample += ", ...";
                throw new InvalidOperationException(
                    "Sheet stock job — you hit Optimize Solid Wood (brown). Wrong button.\n\n" +
                    "Use Optimize (blue PLYWOOD / SHEET GOODS) for plywood, MDF, and melamine.\n\n" +
                    $"Parts are tagged: {sample}");
            }
        }
    }
}
