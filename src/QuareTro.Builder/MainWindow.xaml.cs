/*
 * Estimates panel sheathing and board counts for six kinds of job: a garage wall example, a custom
 * wall, floor underlayment, deck boards with optional railing, roof sheathing, and a whole shed.
 * Each tab has its own refresh method, which its input controls call on every edit. A refresh
 * parses the text fields and validates them, calls the layout services, writes the summary, count
 * and order labels, and draws a preview on the tab's canvas. It then caches the lines that
 * printing needs in per-tab fields. One JobDetails record is shared by all six job-detail
 * sections: it is loaded in the constructor and saved when the window closes. Printing commits the
 * visible section, then builds a TabViewReport for the selected tab from those cached lines.
 */
using System;
using System.ComponentModel;
using QuareTro.Builder.Core;
using QuareTro.Builder.Services;
using QuareTro.Wpf.Services.Licensing;
using QuareTro.Builder.ViewModels;
using System.Collections.Generic;
using System.Linq;
using System.Printing;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace QuareTro.Builder;

public partial class MainWindow : System.Windows.Window
{
    /// <summary>
    /// Calculator for the walls tab. RefreshLayout copies the parsed inputs into it, calls
    /// Recalculate, and reads the summary, sheet-count and order text back out. The walls tab keeps
    /// no cached report fields of its own; BuildActiveTabReport reads its labels directly.
    /// </summary>
    private readonly WallsViewModel _walls = new();
    /// <summary>
    /// The single job record behind every job-detail section. All six sections are given this same
    /// instance in the constructor, so a commit from one tab is seen by another once that tab calls
    /// RefreshFromJob. This is also the object that JobDetailsStore saves on close.
    /// </summary>
    private readonly JobDetails _job = new();
    /// <summary>
    /// These per-tab cached lines feed BuildActiveTabReport. The "—" placeholders are what prints
    /// if a tab's last refresh did not reach its success path.
    /// </summary>
    private string _garageViewDetails = "—";
    private string _garageSheetLine = "Sheets: —";
    /// <summary>
    /// Order lines start empty rather than with a dash, which matches what ClearTabReport resets
    /// them to.
    /// </summary>
    private string _garageOrderLine = string.Empty;
    private string _floorViewDetails = "—";
    private string _floorSheetLine = "Sheets: —";
    private string _floorOrderLine = string.Empty;
    private string _deckViewDetails = "—";
    /// <summary>
    /// The deck tab counts boards, so its empty count line reads "Boards" rather than "Sheets".
    /// RefreshDeckLayout passes the same text to ClearTabReport as its emptyCountLine.
    /// </summary>
    private string _deckBoardLine = "Boards: —";
    private string _deckOrderLine = string.Empty;
    private string _roofViewDetails = "—";
    private string _roofSheetLine = "Sheets: —";
    private string _roofOrderLine = string.Empty;
    private string _shedViewDetails = "—";
    private string _shedSheetLine = "Sheets: —";
    private string _shedOrderLine = string.Empty;

    public MainWindow()
    {
        // InitializeComponent has to run first, because every control used below is created by it.
        // The XAML-wired tab SelectionChanged handler can also fire during this call, which is why
        // that handler checks IsLoaded.
        InitializeComponent();

        // Fills the existing record with any saved job before the sections receive it, so each
        // section starts out pointing at the loaded values. The result of TryLoadInto is ignored,
        // and construction continues either way.
        JobDetailsStore.TryLoadInto(_job);
        GarageJobDetails.Job = _job;
        WallsJobDetails.Job = _job;
        FloorJobDetails.Job = _job;
        DeckJobDetails.Job = _job;
        RoofJobDetails.Job = _job;
        ShedJobDetails.Job = _job;

        // Fixed explanatory notes for the roof and shed tabs. The roof sentence is repeated word
        // for word in RefreshRoofLayout's printed view details, so any change here should be made
        // there too.
        RoofPitchInlineNote.Text =
            "Note: Length and width are footprint (plan view). Pitch with width sizes the sloped face for the diagram and sheet count — not just a line on the order.";
        ShedSheetsOnlyInlineNote.Text =
            "Note: Sheets only — plywood/OSB panel sheathing (walls, floor, roof); not board siding, T1-11, or framing layout.";
        ShedMaterialInlineNote.Text =
            "Floor, wall, and roof thickness choices are for your order notes — layout counts use the shared sheet size above.";

        // The limit note comes from BuilderInputLimits, the same class whose ValidatePlanFeet and
        // ValidateWallHeightFeet reject sizes in the garage and walls refreshes.
        PlanLimitNote.Text = BuilderInputLimits.PlanDimensionLimitNote;
        // The license label is read once at startup and again each time the Help dialog closes.
        RefreshLicenseStatusLabel();

        // Every walls-tab input recalculates the whole wall on each keystroke or selection.
        // RefreshLayout returns at once while IsLoaded is false, so these handlers have no effect
        // until the Loaded handler has run.
        LengthBox.TextChanged += (_, _) => RefreshLayout();
        HeightBox.TextChanged += (_, _) => RefreshLayout();
        WasteBox.TextChanged += (_, _) => RefreshLayout();
        StockCombo.SelectionChanged += (_, _) => RefreshLayout();
        MaterialCombo.SelectionChanged += (_, _) => RefreshLayout();
        DirectionCombo.SelectionChanged += (_, _) => RefreshLayout();
        // WPF raises Checked and Unchecked as separate events, so each checkbox is wired twice to
        // get a refresh in both directions.
        StaggerCheck.Checked += (_, _) => RefreshLayout();
        StaggerCheck.Unchecked += (_, _) => RefreshLayout();
        UseOpeningsCheck.Checked += (_, _) => RefreshLayout();
        UseOpeningsCheck.Unchecked += (_, _) => RefreshLayout();
        Open1LeftBox.TextChanged += (_, _) => RefreshLayout();
        Open1WidthBox.TextChanged += (_, _) => RefreshLayout();
        Open1HeightBox.TextChanged += (_, _) => RefreshLayout();
        Open2LeftBox.TextChanged += (_, _) => RefreshLayout();
        Open2WidthBox.TextChanged += (_, _) => RefreshLayout();
        Open2HeightBox.TextChanged += (_, _) => RefreshLayout();
        // The layout combo gets a named handler instead of a bare RefreshLayout, because it must
        // swap the manual and even-row panels before recalculating.
        OpeningLayoutCombo.SelectionChanged += OpeningLayoutCombo_OnSelectionChanged;
        WindowRowCountBox.TextChanged += (_, _) => RefreshLayout();
        WindowRowWidthBox.TextChanged += (_, _) => RefreshLayout();
        WindowRowHeightBox.TextChanged += (_, _) => RefreshLayout();
        WindowRowSillBox.TextChanged += (_, _) => RefreshLayout();
        WindowRowSpacingBox.TextChanged += (_, _) => RefreshLayout();
        // Sets the panel visibility for the combo's initial selection. Attaching the handler above
        // does not raise it for the selection that is already made.
        SyncOpeningLayoutPanels();

        // The preset button fills the walls-tab fields (see OnGaragePreset), not the garage tab's
        // own inputs.
        GaragePresetButton.Click += OnGaragePreset;
        GarageGableCheck.Checked += (_, _) => OnGarageGableToggled();
        GarageGableCheck.Unchecked += (_, _) => OnGarageGableToggled();
        GaragePitchCombo.SelectionChanged += (_, _) => RefreshGarageExample();
        GarageLengthBox.TextChanged += (_, _) => RefreshGarageExample();
        GarageHeightBox.TextChanged += (_, _) => RefreshGarageExample();
        GarageDoorWidthBox.TextChanged += (_, _) => RefreshGarageExample();
        GarageDoorCountCombo.SelectionChanged += GarageDoorCountCombo_OnSelectionChanged;
        // Sets the door-width box's initial enabled state from the door-count selection made in
        // XAML.
        SyncGarageDoorWidthEnabled();

        FloorLengthBox.TextChanged += (_, _) => RefreshFloorLayout();
        FloorWidthBox.TextChanged += (_, _) => RefreshFloorLayout();
        FloorWasteBox.TextChanged += (_, _) => RefreshFloorLayout();
        FloorStockCombo.SelectionChanged += (_, _) => RefreshFloorLayout();
        FloorMaterialCombo.SelectionChanged += (_, _) => RefreshFloorLayout();
        FloorDirectionCombo.SelectionChanged += (_, _) => RefreshFloorLayout();
        FloorStaggerCheck.Checked += (_, _) => RefreshFloorLayout();
        FloorStaggerCheck.Unchecked += (_, _) => RefreshFloorLayout();

        DeckLengthBox.TextChanged += (_, _) => RefreshDeckLayout();
        DeckWidthBox.TextChanged += (_, _) => RefreshDeckLayout();
        DeckWasteBox.TextChanged += (_, _) => RefreshDeckLayout();
        DeckFaceWidthBox.TextChanged += (_, _) => RefreshDeckLayout();
        DeckBoardCombo.SelectionChanged += (_, _) => RefreshDeckLayout();
        DeckMaterialCombo.SelectionChanged += (_, _) => RefreshDeckLayout();
        DeckDirectionCombo.SelectionChanged += (_, _) => RefreshDeckLayout();
        DeckStaggerCheck.Checked += (_, _) => RefreshDeckLayout();
        DeckStaggerCheck.Unchecked += (_, _) => RefreshDeckLayout();
        // The railing checkbox goes through OnDeckRailingToggled, which enables or disables the
        // seven railing inputs before refreshing.
        DeckRailingCheck.Checked += (_, _) => OnDeckRailingToggled();
        DeckRailingCheck.Unchecked += (_, _) => OnDeckRailingToggled();
        DeckRailLengthTopCheck.Checked += (_, _) => RefreshDeckLayout();
        DeckRailLengthTopCheck.Unchecked += (_, _) => RefreshDeckLayout();
        DeckRailLengthBottomCheck.Checked += (_, _) => RefreshDeckLayout();
        DeckRailLengthBottomCheck.Unchecked += (_, _) => RefreshDeckLayout();
        DeckRailWidthLeftCheck.Checked += (_, _) => RefreshDeckLayout();
        DeckRailWidthLeftCheck.Unchecked += (_, _) => RefreshDeckLayout();
        DeckRailWidthRightCheck.Checked += (_, _) => RefreshDeckLayout();
        DeckRailWidthRightCheck.Unchecked += (_, _) => RefreshDeckLayout();
        DeckPostSpacingBox.TextChanged += (_, _) => RefreshDeckLayout();
        DeckSpindleClearBox.TextChanged += (_, _) => RefreshDeckLayout();
        DeckBalusterWidthBox.TextChanged += (_, _) => RefreshDeckLayout();

        RoofLengthBox.TextChanged += (_, _) => RefreshRoofLayout();
        RoofWidthBox.TextChanged += (_, _) => RefreshRoofLayout();
        RoofWasteBox.TextChanged += (_, _) => RefreshRoofLayout();
        RoofSurfaceCombo.SelectionChanged += (_, _) => RefreshRoofLayout();
        RoofPitchCombo.SelectionChanged += (_, _) => RefreshRoofLayout();
        RoofStockCombo.SelectionChanged += (_, _) => RefreshRoofLayout();
        RoofMaterialCombo.SelectionChanged += (_, _) => RefreshRoofLayout();
        RoofDirectionCombo.SelectionChanged += (_, _) => RefreshRoofLayout();
        RoofStaggerCheck.Checked += (_, _) => RefreshRoofLayout();
        RoofStaggerCheck.Unchecked += (_, _) => RefreshRoofLayout();

        ShedLengthBox.TextChanged += (_, _) => RefreshShedLayout();
        ShedWidthBox.TextChanged += (_, _) => RefreshShedLayout();
        ShedWallHeightBox.TextChanged += (_, _) => RefreshShedLayout();
        ShedWasteBox.TextChanged += (_, _) => RefreshShedLayout();
        ShedDoorWidthBox.TextChanged += (_, _) => RefreshShedLayout();
        ShedRoofStyleCombo.SelectionChanged += (_, _) => RefreshShedLayout();
        ShedPitchCombo.SelectionChanged += (_, _) => RefreshShedLayout();
        ShedStockCombo.SelectionChanged += (_, _) => RefreshShedLayout();
        // A floor material change must re-sync the board-width panel first. Otherwise the refresh
        // would run while that panel still shows or hides the wrong input.
        ShedFloorMaterialCombo.SelectionChanged += (_, _) =>
        {
            SyncShedFloorBoardWidthPanel();
            RefreshShedLayout();
        };
        ShedFloorBoardWidthBox.TextChanged += (_, _) => RefreshShedLayout();
        ShedWallMaterialCombo.SelectionChanged += (_, _) => RefreshShedLayout();
        ShedRoofMaterialCombo.SelectionChanged += (_, _) => RefreshShedLayout();
        ShedStaggerCheck.Checked += (_, _) => RefreshShedLayout();
        ShedStaggerCheck.Unchecked += (_, _) => RefreshShedLayout();
        ShedIncludeFloorCheck.Checked += (_, _) => OnShedFloorToggled();
        ShedIncludeFloorCheck.Unchecked += (_, _) => OnShedFloorToggled();
        ShedDoorCombo.SelectionChanged += ShedDoorCombo_OnSelectionChanged;
        // These initial syncs run in this order: door width, then the floor material enable, then
        // board-width visibility. The last step decides the board-width box's final enabled state
        // from both the material and the include-floor checkbox.
        SyncShedDoorWidthEnabled();
        SyncShedFloorMaterialEnabled();
        SyncShedFloorBoardWidthPanel();

        // Once loaded, each tab is computed once, so every tab's labels, preview and cached report
        // lines are filled before the user visits it. The walls tab computes here for the first
        // time, because RefreshLayout skipped every earlier call. The scrollers' ActualWidth and
        // ActualHeight are zero before layout, and PreviewBudget would map those to its fallback
        // sizes.
        Loaded += (_, _) =>
        {
            RefreshGarageExample();
            RefreshLayout();
            RefreshFloorLayout();
            RefreshDeckLayout();
            RefreshRoofLayout();
            RefreshShedLayout();
        };
        // Only the visible tab's section is committed, so values still being edited there reach
        // _job before the record is written.
        Closing += (_, _) =>
        {
            JobDetailsSectionForTab(MainTabs.SelectedIndex)?.CommitToJob();
            JobDetailsStore.Save(_job);
        };
    }

    private void OpeningLayoutCombo_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        SyncOpeningLayoutPanels();
        // Index 1 is the manual layout. Switching to it also expands the custom-openings expander
        // so its fields are visible. The null-conditional operator makes a null combo count as
        // "not index 1".
        if (OpeningLayoutCombo?.SelectedIndex == 1)
        {
            CustomOpeningsExpander.IsExpanded = true;
        }

        RefreshLayout();
    }

    private void SyncOpeningLayoutPanels()
    {
        // Returns without changing anything if any of the three controls is null.
        if (OpeningLayoutCombo == null || ManualOpeningsPanel == null || EvenRowOpeningsPanel == null)
        {
            return;
        }

        // Only index 0 shows the even-row panel. Any other index, including -1 when nothing is
        // selected, shows the manual panel.
        var evenRow = OpeningLayoutCombo.SelectedIndex == 0;
        ManualOpeningsPanel.Visibility = evenRow ? Visibility.Collapsed : Visibility.Visible;
        EvenRowOpeningsPanel.Visibility = evenRow ? Visibility.Visible : Visibility.Collapsed;
    }

    /// <summary>
    /// Uses the same index-0 rule as SyncOpeningLayoutPanels, so the visible panel and the openings
    /// BuildOpenings produces always agree. A null combo yields false, which means manual mode.
    /// </summary>
    private bool WallsUseEvenRowOpenings() => OpeningLayoutCombo?.SelectedIndex == 0;

    private void GarageDoorCountCombo_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        SyncGarageDoorWidthEnabled();
        RefreshGarageExample();
    }

    private void SyncGarageDoorWidthEnabled()
    {
        if (GarageDoorCountCombo == null || GarageDoorWidthBox == null)
        {
            return;
        }

        // Index 0 means no doors, so the width box is enabled only for index 1 or 2. An index of
        // -1 also disables it.
        GarageDoorWidthBox.IsEnabled = GarageDoorCountCombo.SelectedIndex > 0;
    }

    /// <summary>
    /// Maps the combo index straight to 0, 1 or 2 doors. Any other value, such as -1 when nothing
    /// is selected or a null combo, falls back to two doors. For example, SelectedIndex -1 gives 2,
    /// and RefreshGarageExample then requires a door width.
    /// </summary>
    private int GarageDoorCount() =>
        GarageDoorCountCombo?.SelectedIndex is >= 0 and <= 2 ? GarageDoorCountCombo.SelectedIndex : 2;

    private void ShedDoorCombo_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        SyncShedDoorWidthEnabled();
        RefreshShedLayout();
    }

    private void SyncShedDoorWidthEnabled()
    {
        if (ShedDoorCombo == null || ShedDoorWidthBox == null)
        {
            return;
        }

        // Follows the same rule as the garage: index 0 means no door, so the shed's door width box
        // is enabled only for a later index.
        ShedDoorWidthBox.IsEnabled = ShedDoorCombo.SelectedIndex > 0;
    }

    /// <summary>
    /// Order matters here: the material combo's enabled state is set first, then the board-width
    /// panel is re-synced, and only then does the layout refresh, so the new inputs are read by
    /// that refresh.
    /// </summary>
    private void OnShedFloorToggled()
    {
        SyncShedFloorMaterialEnabled();
        SyncShedFloorBoardWidthPanel();
        RefreshShedLayout();
    }

    private void SyncShedFloorMaterialEnabled()
    {
        if (ShedIncludeFloorCheck == null || ShedFloorMaterialCombo == null)
        {
            return;
        }

        // The floor material combo and the board-width panel are usable only while the floor is
        // included. The panel has its own null check so the combo's state is still applied when
        // the panel is missing.
        var on = ShedIncludeFloorCheck.IsChecked == true;
        ShedFloorMaterialCombo.IsEnabled = on;
        if (ShedFloorBoardWidthPanel != null)
        {
            ShedFloorBoardWidthPanel.IsEnabled = on;
        }
    }

    private void SyncShedFloorBoardWidthPanel()
    {
        if (ShedFloorMaterialCombo == null || ShedFloorBoardWidthPanel == null || ShedFloorBoardWidthBox == null)
        {
            return;
        }

        var floor = ShedSurfaceMaterials.FloorFromIndex(ShedFloorMaterialCombo.SelectedIndex);
        // The board-width panel is visible only for the WoodBoards floor, and its box is enabled
        // only if the floor is also included. For example, with WoodBoards selected but the floor
        // unchecked, the panel shows but the box is greyed out.
        var showBoards = floor == ShedFloorMaterial.WoodBoards;
        ShedFloorBoardWidthPanel.Visibility = showBoards ? Visibility.Visible : Visibility.Collapsed;
        ShedFloorBoardWidthBox.IsEnabled = showBoards && ShedIncludeFloorCheck?.IsChecked == true;
    }

    private void MainTabs_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // SelectionChanged is wired in XAML, so it can fire during InitializeComponent before the
        // other controls and the job record are ready. A combo box's SelectionChanged bubbles up
        // here too, and is not a tab change.
        if (!IsLoaded || e.OriginalSource != MainTabs)
        {
            return;
        }

        // Reloads the newly shown tab's section from the shared job record, so it shows what
        // another tab committed. The walls tab (index 1) is not refreshed in the chain below; its
        // own input handlers update it.
        SyncJobDetailsUiForSelectedTab();

        if (MainTabs.SelectedIndex == 0)
        {
            RefreshGarageExample();
        }
        else if (MainTabs.SelectedIndex == 2)
        {
            RefreshFloorLayout();
        }
        else if (MainTabs.SelectedIndex == 3)
        {
            RefreshDeckLayout();
        }
        else if (MainTabs.SelectedIndex == 4)
        {
            RefreshRoofLayout();
        }
        else if (MainTabs.SelectedIndex == 5)
        {
            RefreshShedLayout();
        }
    }

    /// <summary>
    /// Builds the full shed estimate: floor (optional), walls, gable triangles and roof. The order
    /// is: parse and check the inputs, call ShedSheathingLayout, build optional wall and gable
    /// previews, render, then fill the labels and caches only if the result is valid.
    /// </summary>
    private void RefreshShedLayout()
    {
        // Returns only while the window is not loaded and the canvas has not been created yet.
        // Once InitializeComponent has created the canvas, the method runs even before Loaded.
        if (!IsLoaded && ShedPanelCanvas == null)
        {
            return;
        }

        // Resetting first means every early return below leaves the print cache showing no result
        // for the shed.
        ClearTabReport(ref _shedViewDetails, ref _shedSheetLine, ref _shedOrderLine, ShedJobDetails);

        // TryParse also rejects negative numbers, so "-4" in any of these boxes takes this branch,
        // just like non-numeric text does.
        if (!TryParse(ShedLengthBox.Text, out var lengthFt) ||
            !TryParse(ShedWidthBox.Text, out var widthFt) ||
            !TryParse(ShedWallHeightBox.Text, out var wallHeightFt) ||
            !TryParse(ShedWasteBox.Text, out var wastePercent))
        {
            ShedSummaryLabel.Text = "Enter numeric length, width, wall height, and waste.";
            ShedSheetCountLabel.Text = "Sheets: —";
            ShedBreakdownLabel.Text = string.Empty;
            ShedOrderLineLabel.Text = string.Empty;
            ShedPanelCanvas.Children.Clear();
            return;
        }

        var doors = ShedSheathingLayout.DoorFromIndex(ShedDoorCombo.SelectedIndex);
        // The 3 ft default survives only when there is no door, because the && short-circuits and
        // TryParse never runs. When there is a door, a successful parse overwrites it.
        double doorWidthFt = 3d;
        if (doors != ShedDoorPlacement.None && !TryParse(ShedDoorWidthBox.Text, out doorWidthFt))
        {
            ShedSummaryLabel.Text = "Enter numeric door width.";
            ShedSheetCountLabel.Text = "Sheets: —";
            ShedBreakdownLabel.Text = string.Empty;
            ShedOrderLineLabel.Text = string.Empty;
            ShedPanelCanvas.Children.Clear();
            return;
        }

        var stock = PanelCatalog.StockFromIndex(ShedStockCombo.SelectedIndex);
        var pitch = GarageExampleLayout.PitchFromComboIndex(ShedPitchCombo.SelectedIndex);
        var roofStyle = ShedSheathingLayout.RoofStyleFromIndex(ShedRoofStyleCombo.SelectedIndex);
        var floorMaterial = ShedSurfaceMaterials.FloorFromIndex(ShedFloorMaterialCombo.SelectedIndex);
        var wallMaterial = ShedSurfaceMaterials.WallFromIndex(ShedWallMaterialCombo.SelectedIndex);
        var wallsSheathed = ShedSurfaceMaterials.EstimatesWallPanels(wallMaterial);
        var includeFloor = ShedIncludeFloorCheck.IsChecked == true;
        // The 5.5 in default likewise applies only when the floor is excluded or is not a board
        // floor. Otherwise the parsed face width replaces it.
        double floorBoardWidthIn = 5.5;
        if (includeFloor &&
            ShedSurfaceMaterials.EstimatesFloorBoards(floorMaterial) &&
            !TryParse(ShedFloorBoardWidthBox.Text, out floorBoardWidthIn))
        {
            ShedSummaryLabel.Text = "Enter numeric board face width for wood floor.";
            ShedSheetCountLabel.Text = "Sheets: —";
            ShedBreakdownLabel.Text = string.Empty;
            ShedOrderLineLabel.Text = string.Empty;
            ShedPanelCanvas.Children.Clear();
            return;
        }

        // Shed walls are always previewed hung horizontally, so the default stagger is taken for
        // that direction, or 0 when stagger is off. The layout input below gets the checkbox's
        // bool separately.
        var wallStaggerIn = ShedStaggerCheck.IsChecked == true
            ? WallPanelLayout.DefaultStaggerInches(stock, PanelHangDirection.Horizontal)
            : 0d;

        var sheathing = ShedSheathingLayout.Layout(new ShedSheathingInput(
            lengthFt,
            widthFt,
            wallHeightFt,
            pitch,
            roofStyle,
            doors,
            doorWidthFt,
            includeFloor,
            floorMaterial,
            floorBoardWidthIn,
            wallMaterial,
            stock,
            ShedStaggerCheck.IsChecked == true,
            wastePercent));

        // A door cutout is drawn only for GableEnd placement, centred on a wall that is the shed's
        // width wide. Every other placement passes null openings to the preview.
        var doorOpenings = doors == ShedDoorPlacement.GableEnd
            ? ShedSheathingLayout.SingleDoorCentered(widthFt, wallHeightFt, doorWidthFt)
            : null;

        WallLayoutResult? wallPreview = null;
        GableLayoutResult? gablePreview = null;
        // The detailed wall and gable previews are built only for sheathed walls under a gable
        // roof. Otherwise both stay null, and the renderer gets nulls for them.
        if (wallsSheathed && roofStyle == ShedRoofStyle.Gable)
        {
            // The preview wall uses the shed's width as its length, so it is the gable-end wall
            // that carries the door. A waste of 0 is passed because this layout only drives the
            // drawing.
            wallPreview = WallPanelLayout.Layout(new WallLayoutInput(
                widthFt,
                wallHeightFt,
                stock,
                PanelHangDirection.Horizontal,
                wallStaggerIn,
                doorOpenings), 0d);
            // The ridge rise comes from the pitch over the full width in inches. For example, a 10
            // ft wide shed gives a 120 in span.
            var ridgeIn = pitch.RidgeHeightInches(widthFt * 12d);
            gablePreview = GableEndLayout.Layout(new GableLayoutInput(
                widthFt * 12d,
                ridgeIn,
                wallHeightFt * 12d,
                stock,
                PanelHangDirection.Horizontal,
                wallStaggerIn));
        }

        // Rendering happens before the validity check, so the renderer also receives invalid
        // sheathing results along with the previews.
        ShedPreviewRenderer.Render(
            ShedPanelCanvas,
            lengthFt,
            widthFt,
            wallHeightFt,
            pitch,
            roofStyle,
            wallPreview,
            gablePreview,
            wallMaterial,
            doorOpenings,
            sheathing);

        // On an invalid result the labels are reset, but the canvas keeps whatever the renderer
        // just drew.
        if (!sheathing.IsValid)
        {
            ShedSummaryLabel.Text = sheathing.Message ?? "Invalid shed size.";
            ShedSheetCountLabel.Text = "Sheets: —";
            ShedBreakdownLabel.Text = string.Empty;
            ShedOrderLineLabel.Text = string.Empty;
            return;
        }

        var b = sheathing.Breakdown;
        var roofMaterial = ShedSurfaceMaterials.RoofFromIndex(ShedRoofMaterialCombo.SelectedIndex);
        var floorPanels = ShedSurfaceMaterials.EstimatesFloorPanels(floorMaterial);
        var floorBoards = ShedSurfaceMaterials.EstimatesFloorBoards(floorMaterial);
        // Applies the waste per surface, not to the grand total. The out values are the
        // per-surface order counts that the breakdown text below reports.
        var totalOrder = ShedSurfaceMaterials.TotalSheetsWithSplitWaste(
            b, wastePercent, includeFloor, floorMaterial, wallMaterial,
            out var floorSheets, out var floorBoardPieces, out var wallOrder, out var roofOrder);
        // The label has two forms. When a board floor yields board pieces, those pieces are listed
        // separately from the sheet total.
        ShedSheetCountLabel.Text = floorBoards && floorBoardPieces > 0
            ? $"Sheets to order: {totalOrder} (sheathing stock base {b.TotalBase}, {wastePercent:0.#}% waste per surface) · Floor boards: {floorBoardPieces} to order ({b.FloorBase} base + waste)"
            : $"Sheets to order: {totalOrder} (stock base {b.TotalBase}, {wastePercent:0.#}% waste per surface)";
        var breakdown = new List<string>();
        if (includeFloor)
        {
            // Only one floor entry is added. A panel or board floor whose base is 0 adds nothing,
            // and neither does an excluded floor.
            if (floorPanels && b.FloorBase > 0)
            {
                breakdown.Add($"Floor: {b.FloorBase} base → {floorSheets} order (panel sheets)");
            }
            else if (floorBoards && b.FloorBase > 0)
            {
                breakdown.Add($"Floor: {b.FloorBase} boards base → {floorBoardPieces} order · {b.FloorBoardFaceWidthInches:0.##}\" face · {DeckBoardCatalog.BoardLabel(b.FloorBoardPreset)}");
            }
            else if (floorMaterial == ShedFloorMaterial.NonPanelNotEstimated)
            {
                breakdown.Add("Floor: gravel / skids / other — not estimated");
            }
        }

        if (wallsSheathed)
        {
            // The wall piece count sums side walls, gable walls and gable triangles; for example,
            // 8 + 4 + 2 = 14 pcs. The per-part split is appended only when there are gable
            // triangles.
            var wallPieces = b.SideWallBase + b.GableWallBase + b.GableTriangleBase;
            breakdown.Add(
                $"Walls: {wallPieces} pcs on layout ({b.WallShellStock} stock)" +
                (b.GableTriangleBase > 0 ? $" · sides {b.SideWallBase}, gable walls {b.GableWallBase}, gable Δ {b.GableTriangleBase} pcs" : "") +
                $" → {wallOrder} order");
        }
        else
        {
            breakdown.Add("Walls: solid wood siding — not estimated");
        }

        breakdown.Add($"Roof: {b.RoofBase} pcs ({b.RoofStock} stock) → {roofOrder} order");
        ShedBreakdownLabel.Text = string.Join(" · ", breakdown);
        var orderLines = ShedSurfaceMaterials.OrderLines(
            b, stock, wastePercent, includeFloor, floorMaterial, wallMaterial, roofMaterial);
        // Each order line goes on its own screen line, one per material returned by OrderLines.
        ShedOrderLineLabel.Text = string.Join(Environment.NewLine, orderLines);
        ShedSummaryLabel.Text = sheathing.SummaryLine;

        // Builds the printed view details: a size headline, the summary, then each breakdown entry
        // on its own line. BuildActiveTabReport splits them back apart on newlines.
        _shedViewDetails = string.Join(
            Environment.NewLine,
            new[]
            {
                $"Shed sheathing total: {lengthFt:0.#}′ × {widthFt:0.#}′ × {wallHeightFt:0.#}′ wall.",
                sheathing.SummaryLine,
            }.Concat(breakdown));
        // The caches are copied from the labels after every label is final, so the print shows
        // exactly what is on screen.
        _shedSheetLine = ShedSheetCountLabel.Text;
        _shedOrderLine = ShedOrderLineLabel.Text;
        ShedJobDetails.ViewDetailLines = _shedViewDetails;
    }

    /// <summary>
    /// Lays out roof sheathing on one or two developed sloped faces. It shows one face's diagram,
    /// and the counts include every face.
    /// </summary>
    private void RefreshRoofLayout()
    {
        if (!IsLoaded && RoofPanelCanvas == null)
        {
            return;
        }

        ClearTabReport(ref _roofViewDetails, ref _roofSheetLine, ref _roofOrderLine, RoofJobDetails);

        if (!TryParse(RoofLengthBox.Text, out var lengthFt) ||
            !TryParse(RoofWidthBox.Text, out var widthFt) ||
            !TryParse(RoofWasteBox.Text, out var wastePercent))
        {
            RoofSummaryLabel.Text = "Enter numeric length, width, and waste.";
            RoofSheetCountLabel.Text = "Sheets: —";
            RoofOrderLineLabel.Text = string.Empty;
            RoofPanelCanvas.Children.Clear();
            RoofPlanDimsLabel.Text = "—";
            return;
        }

        // Sets the surface note as soon as the numbers parse, before the size is validated, so it
        // follows the combo even when the layout is rejected.
        var surface = RoofSheathingLayout.SurfaceFromIndex(RoofSurfaceCombo.SelectedIndex);
        RoofSurfaceInlineNote.Text = RoofSurfaceExplain.InlineNote(surface);
        var pitch = GarageExampleLayout.PitchFromComboIndex(RoofPitchCombo.SelectedIndex);
        var stock = PanelCatalog.StockFromIndex(RoofStockCombo.SelectedIndex);
        var material = PanelCatalog.RoofMaterialFromIndex(RoofMaterialCombo.SelectedIndex);
        // Index 1 hangs sheets vertically. Every other index, including -1, hangs them
        // horizontally.
        var hang = RoofDirectionCombo.SelectedIndex == 1 ? PanelHangDirection.Vertical : PanelHangDirection.Horizontal;
        var stagger = RoofStaggerCheck.IsChecked == true;

        var sheathing = RoofSheathingLayout.Layout(
            lengthFt,
            widthFt,
            pitch,
            surface,
            stock,
            hang,
            stagger,
            wastePercent);

        if (!sheathing.IsValid)
        {
            RoofSummaryLabel.Text = sheathing.Message ?? "Invalid roof size.";
            RoofSheetCountLabel.Text = "Sheets: —";
            RoofOrderLineLabel.Text = string.Empty;
            RoofPanelCanvas.Children.Clear();
            RoofPlanDimsLabel.Text = "—";
            return;
        }

        // The diagram and the "pieces on diagram" count come from one face only. The sheet totals
        // below come from the whole-roof result.
        var layout = sheathing.OneFaceLayout;
        var basePerFace = layout.BaseSheetCount;
        // For two planes, the per-face base is shown. For example, 9 per face gives " · 9 sheets
        // per face × 2".
        var surfaceNote = sheathing.PlaneCount == 2
            ? $" · {basePerFace} sheets per face × 2"
            : string.Empty;
        RoofPlanDimsLabel.Text =
            $"{lengthFt:0.#}′ along ridge × {sheathing.SlopeLengthFeetPerFace:0.##}′ slope (one face)" +
            (sheathing.PlaneCount == 2 ? " · gable ×2" : "");
        RoofSummaryLabel.Text =
            $"Roof {lengthFt:0.#}×{widthFt:0.#} ft footprint · {pitch.Label} · {RoofSheathingLayout.SurfaceLabel(surface)} · " +
            $"{PanelCatalog.StockLabel(stock)} · {(hang == PanelHangDirection.Horizontal ? "horizontal" : "vertical")} run · " +
            $"{layout.BaseSheetCount} pieces on diagram{surfaceNote}";
        RoofSheetCountLabel.Text =
            $"Sheets: {sheathing.SheetsWithWaste} (base {sheathing.BaseSheetCount}, waste {wastePercent:0.#}%" +
            $"{(sheathing.PlaneCount == 2 ? $"; {basePerFace} per face" : "")})";
        RoofOrderLineLabel.Text = PanelCatalog.RoofOrderLine(sheathing.SheetsWithWaste, stock, material);

        var (viewW, viewH) = PreviewBudget(RoofPreviewScroller);
        // A developed roof face is a flat rectangle, so the floor renderer draws it. It gets the
        // length along the ridge and the slope length in place of the floor length and width.
        FloorPreviewRenderer.Render(RoofPanelCanvas, layout, lengthFt, sheathing.SlopeLengthFeetPerFace, viewW, viewH);

        // The cached print lines repeat the footprint, the developed face, the surface note and
        // the fixed footprint note, then the on-screen summary.
        _roofViewDetails = string.Join(
            Environment.NewLine,
            new[]
            {
                $"Roof sheathing: {lengthFt:0.#}′ × {widthFt:0.#}′ footprint · {RoofSheathingLayout.SurfaceLabel(surface)} · pitch {pitch.Label}.",
                $"Developed face: {lengthFt:0.#}′ × {sheathing.SlopeLengthFeetPerFace:0.##}′ slope.",
                RoofSurfaceExplain.InlineNote(surface),
                "Length and width are footprint (plan view). Pitch with width sizes the sloped face for the diagram and sheet count — not just a line on the order.",
                RoofSummaryLabel.Text,
            });
        _roofSheetLine = RoofSheetCountLabel.Text;
        _roofOrderLine = RoofOrderLineLabel.Text;
        RoofJobDetails.ViewDetailLines = _roofViewDetails;
    }

    private void OnDeckRailingToggled()
    {
        // All seven railing inputs follow the checkbox. Their values are kept while disabled, and
        // RefreshDeckLayout only reads them when railing is on.
        var on = DeckRailingCheck.IsChecked == true;
        DeckRailLengthTopCheck.IsEnabled = on;
        DeckRailLengthBottomCheck.IsEnabled = on;
        DeckRailWidthLeftCheck.IsEnabled = on;
        DeckRailWidthRightCheck.IsEnabled = on;
        DeckPostSpacingBox.IsEnabled = on;
        DeckSpindleClearBox.IsEnabled = on;
        DeckBalusterWidthBox.IsEnabled = on;
        RefreshDeckLayout();
    }

    /// <summary>
    /// Reads the four railing side checkboxes. They are read again wherever the sides summary is
    /// printed, so that text reflects the current checks.
    /// </summary>
    private DeckRailingSides ReadDeckRailingSides()
    {
        return new DeckRailingSides(
            DeckRailLengthTopCheck.IsChecked == true,
            DeckRailLengthBottomCheck.IsChecked == true,
            DeckRailWidthLeftCheck.IsChecked == true,
            DeckRailWidthRightCheck.IsChecked == true);
    }

    /// <summary>
    /// Lays out deck boards and, if asked, railing posts and spindles. The board result decides
    /// validity, and a railing problem only changes the railing line.
    /// </summary>
    private void RefreshDeckLayout()
    {
        if (!IsLoaded && DeckPanelCanvas == null)
        {
            return;
        }

        // The deck's count line reads "Boards", so the matching empty text is passed instead of
        // the default "Sheets: —".
        ClearTabReport(ref _deckViewDetails, ref _deckBoardLine, ref _deckOrderLine, DeckJobDetails, "Boards: —");

        if (!TryParse(DeckLengthBox.Text, out var lengthFt) ||
            !TryParse(DeckWidthBox.Text, out var widthFt) ||
            !TryParse(DeckWasteBox.Text, out var wastePercent) ||
            !TryParse(DeckFaceWidthBox.Text, out var faceWidthIn))
        {
            DeckSummaryLabel.Text = "Enter numeric length, width, face width, and waste.";
            DeckBoardCountLabel.Text = "Boards: —";
            DeckRailingCountLabel.Text = "Railing: —";
            DeckOrderLineLabel.Text = string.Empty;
            DeckPanelCanvas.Children.Clear();
            DeckPlanDimsLabel.Text = "—";
            return;
        }

        var board = DeckBoardCatalog.PresetFromIndex(DeckBoardCombo.SelectedIndex);
        var material = DeckBoardCatalog.MaterialFromIndex(DeckMaterialCombo.SelectedIndex);
        // The composite note is shown for Composite material only, and it is set before validity
        // is known.
        DeckCompositeNote.Visibility = material == DeckBoardMaterial.Composite
            ? Visibility.Visible
            : Visibility.Collapsed;
        var hang = DeckDirectionCombo.SelectedIndex == 1 ? PanelHangDirection.Vertical : PanelHangDirection.Horizontal;
        var stagger = DeckStaggerCheck.IsChecked == true;
        var layout = DeckSurfaceLayout.Layout(lengthFt, widthFt, board, hang, stagger, wastePercent, faceWidthIn);

        if (!layout.IsValid)
        {
            DeckSummaryLabel.Text = layout.Message ?? "Invalid deck size.";
            DeckBoardCountLabel.Text = "Boards: —";
            DeckRailingCountLabel.Text = "Railing: —";
            DeckOrderLineLabel.Text = string.Empty;
            DeckPanelCanvas.Children.Clear();
            return;
        }

        DeckPlanDimsLabel.Text = $"{lengthFt:0.#}′ length × {widthFt:0.#}′ width (deck surface)";
        var runAlong = hang == PanelHangDirection.Horizontal ? "along length" : "along width";
        DeckSummaryLabel.Text =
            $"Deck {lengthFt:0.#}×{widthFt:0.#} ft · {DeckBoardCatalog.BoardLabel(board)} · {faceWidthIn:0.##}″ face · {DeckBoardCatalog.MaterialLabel(material)} · boards {runAlong} · {layout.BaseSheetCount} pieces";
        DeckBoardCountLabel.Text = $"Boards: {layout.SheetsWithWaste} (base {layout.BaseSheetCount}, waste {wastePercent:0.#}%)";

        // The railing stays null unless railing is on and post spacing, max clear and baluster
        // width all parse. Even then, DeckRailingLayout can return an invalid result.
        DeckRailingResult? railing = null;
        var includeRailing = DeckRailingCheck.IsChecked == true;
        if (includeRailing)
        {
            if (TryParse(DeckPostSpacingBox.Text, out var postSpacingFt) &&
                TryParse(DeckSpindleClearBox.Text, out var maxClearIn) &&
                TryParse(DeckBalusterWidthBox.Text, out var pickWidthIn))
            {
                var sides = ReadDeckRailingSides();
                railing = DeckRailingLayout.Layout(new DeckRailingInput(
                    lengthFt,
                    widthFt,
                    sides,
                    postSpacingFt,
                    maxClearIn,
                    pickWidthIn));
            }

            if (railing?.IsValid == true)
            {
                DeckRailingCountLabel.Text =
                    $"Railing: {railing.PostCount} posts · {railing.SpindleCount} spindles · {railing.TotalRailFeet:0.#}′ rail · " +
                    $"{railing.MaxClearBetweenSpindlesInches:0.##}″ clear @ {railing.BalusterWidthInches:0.##}″ pickets " +
                    $"({DeckRailingLayout.SidesSummary(ReadDeckRailingSides())})";
            }
            else
            {
                // If a railing parse failed, the railing is null and this prompt shows. If the
                // layout rejected the input, its own message shows, or the prompt when it has
                // none.
                DeckRailingCountLabel.Text = railing?.Message ?? "Railing: enter post spacing, max clear, and baluster width.";
            }
        }
        else
        {
            DeckRailingCountLabel.Text = "Railing: —";
        }

        // The board order line always appears. The railing post and spindle note is appended only
        // for a valid railing result.
        var order = DeckBoardCatalog.OrderLine(layout.SheetsWithWaste, board, material);
        if (railing != null && railing.IsValid)
        {
            order += " · " + DeckRailingLayout.OrderNote(railing.PostCount, railing.SpindleCount);
        }

        DeckOrderLineLabel.Text = order;

        var (viewW, viewH) = PreviewBudget(DeckPreviewScroller);
        // The railing is passed to the preview only while the checkbox is on.
        DeckPreviewRenderer.Render(
            DeckPanelCanvas,
            layout,
            lengthFt,
            widthFt,
            viewW,
            viewH,
            includeRailing ? railing : null);

        // The printed view starts with the deck summary and adds a railing line only when the
        // railing result is valid.
        var viewLines = new List<string> { DeckSummaryLabel.Text };
        if (railing != null && railing.IsValid)
        {
            viewLines.Add(
                $"Railing ({DeckRailingLayout.SidesSummary(ReadDeckRailingSides())}): {railing.PostCount} posts · {railing.SpindleCount} spindles · {railing.TotalRailFeet:0.#}′ rail · " +
                $"max {railing.MaxClearBetweenSpindlesInches:0.##}″ clear.");
        }

        _deckViewDetails = string.Join(Environment.NewLine, viewLines);
        _deckBoardLine = DeckBoardCountLabel.Text;
        _deckOrderLine = DeckOrderLineLabel.Text;
        DeckJobDetails.ViewDetailLines = _deckViewDetails;
    }

    /// <summary>
    /// Lays out floor underlayment top-down over a length × width room, using the wall layout
    /// engine.
    /// </summary>
    private void RefreshFloorLayout()
    {
        if (!IsLoaded && FloorPanelCanvas == null)
        {
            return;
        }

        ClearTabReport(ref _floorViewDetails, ref _floorSheetLine, ref _floorOrderLine, FloorJobDetails);

        if (!TryParse(FloorLengthBox.Text, out var lengthFt) ||
            !TryParse(FloorWidthBox.Text, out var widthFt) ||
            !TryParse(FloorWasteBox.Text, out var wastePercent))
        {
            FloorSummaryLabel.Text = "Enter numeric length, width, and waste.";
            FloorSheetCountLabel.Text = "Sheets: —";
            FloorOrderLineLabel.Text = string.Empty;
            FloorPanelCanvas.Children.Clear();
            FloorPlanDimsLabel.Text = "—";
            return;
        }

        var stock = PanelCatalog.StockFromIndex(FloorStockCombo.SelectedIndex);
        var floorMaterial = PanelCatalog.FloorMaterialFromIndex(FloorMaterialCombo.SelectedIndex);
        var hang = FloorDirectionCombo.SelectedIndex == 1 ? PanelHangDirection.Vertical : PanelHangDirection.Horizontal;
        // When stagger is checked, the default stagger offset for the chosen stock and direction
        // is used, otherwise 0. The checkbox's bool is also passed into the input.
        var stagger = FloorStaggerCheck.IsChecked == true ? WallPanelLayout.DefaultStaggerInches(stock, hang) : 0d;
        // The floor reuses WallPanelLayout. FloorUnderlayLayout.Input turns the room plan into a
        // wall-style input, and the layout applies the waste.
        var layout = WallPanelLayout.Layout(
            FloorUnderlayLayout.Input(
                lengthFt,
                widthFt,
                stock,
                hang,
                stagger,
                FloorStaggerCheck.IsChecked == true),
            wastePercent);

        if (!layout.IsValid)
        {
            FloorSummaryLabel.Text = layout.Message ?? "Invalid floor size.";
            FloorSheetCountLabel.Text = "Sheets: —";
            FloorOrderLineLabel.Text = string.Empty;
            FloorPanelCanvas.Children.Clear();
            return;
        }

        FloorPlanDimsLabel.Text = $"{lengthFt:0.#}′ length × {widthFt:0.#}′ width (floor area)";
        FloorSummaryLabel.Text =
            $"Floor {lengthFt:0.#}×{widthFt:0.#} ft · {PanelCatalog.StockLabel(stock)} · {PanelCatalog.FloorMaterialLabel(floorMaterial)} · " +
            $"{(hang == PanelHangDirection.Horizontal ? "horizontal" : "vertical")} run · {layout.BaseSheetCount} pieces";
        FloorSheetCountLabel.Text = $"Sheets: {layout.SheetsWithWaste} (base {layout.BaseSheetCount}, waste {wastePercent:0.#}%)";
        FloorOrderLineLabel.Text = PanelCatalog.FloorOrderLine(layout.SheetsWithWaste, stock, floorMaterial);

        var (viewW, viewH) = PreviewBudget(FloorPreviewScroller);
        // The same renderer used for the roof face draws the plan at length × width within the
        // preview budget.
        FloorPreviewRenderer.Render(FloorPanelCanvas, layout, lengthFt, widthFt, viewW, viewH);

        _floorViewDetails = string.Join(
            Environment.NewLine,
            new[]
            {
                $"Floor underlayment: {lengthFt:0.#}′ × {widthFt:0.#}′ room (top-down layout).",
                FloorSummaryLabel.Text,
            });
        _floorSheetLine = FloorSheetCountLabel.Text;
        _floorOrderLine = FloorOrderLineLabel.Text;
        FloorJobDetails.ViewDetailLines = _floorViewDetails;
    }

    private void OnGarageGableToggled()
    {
        // The pitch panel is usable only while the gable is included. Its selection is still kept
        // for when the gable is turned back on.
        GaragePitchPanel.IsEnabled = GarageGableCheck.IsChecked == true;
        RefreshGarageExample();
    }

    /// <summary>
    /// Builds the garage wall example on fixed 4×8 stock, with optional centred doors and an
    /// optional gable above. The checks run in a fixed order: parse length and height, then door
    /// width, then the plan limits, then the wall-size check.
    /// </summary>
    private void RefreshGarageExample()
    {
        if (!IsLoaded && GaragePanelCanvas == null)
        {
            return;
        }

        ClearTabReport(ref _garageViewDetails, ref _garageSheetLine, ref _garageOrderLine, GarageJobDetails);

        var includeGable = GarageGableCheck.IsChecked == true;
        // The pitch is read only when the gable is on. A null pitch stands for "no gable" in the
        // later steps.
        RoofPitch? roofPitch = includeGable
            ? GarageExampleLayout.PitchFromComboIndex(GaragePitchCombo.SelectedIndex)
            : null;
        var doorCount = GarageDoorCount();

        if (!TryParse(GarageLengthBox.Text, out var lengthFt) ||
            !TryParse(GarageHeightBox.Text, out var heightFt))
        {
            GarageSummaryLabel.Text = "Enter numeric length and height.";
            GarageSheetCountLabel.Text = "Sheets: —";
            GarageOrderLineLabel.Text = string.Empty;
            GaragePanelCanvas.Children.Clear();
            GarageElevationDimsLabel.Text = "Elevation: —";
            return;
        }

        // With no doors, the width stays 0 and the width box is never read.
        double doorWidthFt = 0d;
        if (doorCount > 0)
        {
            // TryParse accepts 0, so a door width must be checked separately as greater than zero.
            if (!TryParse(GarageDoorWidthBox.Text, out doorWidthFt) || doorWidthFt <= 0)
            {
                GarageSummaryLabel.Text = "Enter each door width greater than zero.";
                GarageSheetCountLabel.Text = "Sheets: —";
                GarageOrderLineLabel.Text = string.Empty;
                GaragePanelCanvas.Children.Clear();
                GarageElevationDimsLabel.Text = "Elevation: —";
                return;
            }
        }

        // The ?? means the height is validated only if the length passes, and only the first
        // message is shown.
        var planErr = BuilderInputLimits.ValidatePlanFeet(lengthFt, "Length")
            ?? BuilderInputLimits.ValidateWallHeightFeet(heightFt);
        if (planErr != null)
        {
            GarageSummaryLabel.Text = planErr;
            GarageSheetCountLabel.Text = "Sheets: —";
            GarageOrderLineLabel.Text = string.Empty;
            GaragePanelCanvas.Children.Clear();
            GarageElevationDimsLabel.Text = "Elevation: —";
            return;
        }

        // This is the one early return that also caches its message into the view details. A print
        // made now shows why the wall was rejected.
        var err = GarageExampleLayout.ValidateWallSize(lengthFt, heightFt, doorWidthFt, doorCount);
        if (err != null)
        {
            GarageSummaryLabel.Text = err;
            GarageSheetCountLabel.Text = "Sheets: —";
            GarageOrderLineLabel.Text = string.Empty;
            GaragePanelCanvas.Children.Clear();
            GarageElevationDimsLabel.Text = "Elevation: —";
            _garageViewDetails = err;
            GarageJobDetails.ViewDetailLines = err;
            return;
        }

        const PanelStockPreset panelStock = PanelStockPreset.Size4x8;
        var wallInput = GarageExampleLayout.WallInput(lengthFt, heightFt, doorWidthFt, doorCount, panelStock);
        // The layout is given 0% waste, because the garage applies its own fixed 10% to the
        // combined count below.
        var layout = WallPanelLayout.Layout(wallInput, 0d);

        if (!layout.IsValid)
        {
            GarageSummaryLabel.Text = layout.Message ?? "Could not lay out garage example.";
            GarageSheetCountLabel.Text = "Sheets: —";
            GarageOrderLineLabel.Text = string.Empty;
            GaragePanelCanvas.Children.Clear();
            _garageViewDetails = layout.Message ?? "Invalid garage layout.";
            _garageSheetLine = "Sheets: —";
            _garageOrderLine = string.Empty;
            GarageJobDetails.ViewDetailLines = _garageViewDetails;
            return;
        }

        GableLayoutResult? gable = null;
        if (includeGable && roofPitch.HasValue)
        {
            gable = GableEndLayout.Layout(
                GarageExampleLayout.GableInput(lengthFt, heightFt, roofPitch.Value, panelStock));
        }

        // Wall and gable pieces are nested into a single stock count, which can come out below the
        // sum of their separate counts.
        var totalBase = GarageSheathingOrder.StockSheetCount(layout, gable, panelStock, PanelHangDirection.Horizontal);
        // Adds a fixed 10% and rounds up to whole sheets. For example, a base of 12 gives 13.2,
        // ordered as 14.
        var totalWithWaste = (int)Math.Ceiling(totalBase * 1.1);
        var material = PanelMaterial.SheathingPlywoodHalfInch;
        var gableNote = includeGable && roofPitch.HasValue
            ? $" · gable {roofPitch.Value.Label} pitch · ridge +{roofPitch.Value.RidgeHeightInches(lengthFt * 12d) / 12d:0.#}′"
            : string.Empty;
        var doorNote = doorCount switch
        {
            0 => "no doors",
            1 => $"one {doorWidthFt:0.#}′ door",
            _ => $"two {doorWidthFt:0.#}′ doors",
        };

        GarageSummaryLabel.Text =
            $"{lengthFt:0.#}×{heightFt:0.#} ft wall · {doorNote}{gableNote} · 4×8 · horizontal · stagger · {layout.Openings.Count} openings · " +
            $"wall {layout.BaseSheetCount} pcs ({layout.StockSheetCount} stock)" +
            (gable is { IsValid: true } gablePreview ? $" · gable {gablePreview.BaseSheetCount} pcs ({gablePreview.StockSheetCount} stock)" : string.Empty);

        var stockSum = layout.StockSheetCount + (gable?.StockSheetCount ?? 0);
        // The nesting note appears only when nesting saved sheets. For example, 10 wall + 4 gable
        // stock sheets nested into 12 gives ", nested from 14 wall+gable".
        var nestNote = includeGable && gable is { IsValid: true } && totalBase < stockSum
            ? $", nested from {stockSum} wall+gable"
            : string.Empty;
        GarageSheetCountLabel.Text =
            $"Sheets: {totalWithWaste} (base {totalBase} stock{nestNote}, waste 10%)";
        GarageOrderLineLabel.Text = PanelCatalog.OrderLine(totalWithWaste, panelStock, material);

        GaragePanelTitle.Text = includeGable
            ? "Panel layout — blue = wall, green = gable, tan = cut pieces"
            : "Panel layout — blue = full modules, tan = cut pieces";

        if (includeGable && roofPitch.HasValue)
        {
            // The rise to the peak is the ridge height over the wall length, converted from inches
            // to feet.
            var rise = roofPitch.Value.RidgeHeightInches(lengthFt * 12d) / 12d;
            GarageElevationDimsLabel.Text =
                $"Elevation: {lengthFt:0.#}′ wide · {heightFt:0.#}′ floor to eave · +{rise:0.#}′ to peak";
        }
        else
        {
            GarageElevationDimsLabel.Text = $"Elevation: {lengthFt:0.#}′ wide × {heightFt:0.#}′ high (floor to eave)";
        }

        var (viewW, viewH) = PreviewBudget(GaragePreviewScroller);
        // The preview's total height includes the ridge only for a valid gable, so the scale fits
        // the whole elevation.
        var ridgeIn = gable?.IsValid == true ? gable.RidgeHeightInches : 0d;
        var totalH = layout.WallHeightInches + ridgeIn;
        var previewScale = GarageElevationRenderer.ComputePreviewScale(layout.WallLengthInches, totalH, viewW, viewH);
        GarageElevationRenderer.Render(GaragePanelCanvas, layout, gable, roofPitch, viewW, viewH, previewScale);

        // With the doors centred, the remaining wall is split equally, giving the same jamb width
        // at each end.
        var jambEach = WallPanelLayout.SymmetricJambFeet(lengthFt, doorWidthFt, doorCount);
        var doorDesc = doorCount switch
        {
            0 => $"Garage wall: {lengthFt:0.#}′ × {heightFt:0.#}′ (eave). No door openings (solid sheathing).",
            1 => $"Garage wall: {lengthFt:0.#}′ × {heightFt:0.#}′ (eave). One {doorWidthFt:0.#}′ door centered; {jambEach:0.#}′ jamb each side.",
            _ => $"Garage wall: {lengthFt:0.#}′ × {heightFt:0.#}′ (eave). Two {doorWidthFt:0.#}′ doors centered; {jambEach:0.#}′ jamb each side.",
        };

        // The printed details are the door description, the gable line, the summary and an
        // explanation of base versus order.
        _garageViewDetails = string.Join(
            Environment.NewLine,
            new[]
            {
                doorDesc,
                includeGable && roofPitch.HasValue
                    ? $"Gable end: yes · roof pitch {roofPitch.Value.Label} · ridge +{roofPitch.Value.RidgeHeightInches(lengthFt * 12d) / 12d:0.#}′ above eave."
                    : "Gable end: no (wall face only).",
                GarageSummaryLabel.Text,
                "The bold sheet total is what to buy. Base is the fewest full 4×8 sheets needed after nesting cuts from the layout. That number is higher than the piece count on the drawing. Waste adds a small extra allowance for trim, bad cuts, and breakage—so the order total is usually a little above base.",
            });
        _garageSheetLine = GarageSheetCountLabel.Text;
        _garageOrderLine = GarageOrderLineLabel.Text;
        GarageJobDetails.ViewDetailLines = _garageViewDetails;
    }

    /// <summary>
    /// Loads a two-opening example into the walls tab: a 26 × 8 ft wall with two 10 ft openings at
    /// 3 ft and 13 ft. Each assignment raises TextChanged and triggers a recalculation. The
    /// explicit sync and refresh at the end cover the case where the layout combo was already at
    /// index 1 and raised no event.
    /// </summary>
    private void OnGaragePreset(object sender, RoutedEventArgs e)
    {
        LengthBox.Text = "26";
        HeightBox.Text = "8";
        UseOpeningsCheck.IsChecked = true;
        Open1LeftBox.Text = "3";
        Open1WidthBox.Text = "10";
        Open1HeightBox.Text = "8";
        Open2LeftBox.Text = "13";
        Open2WidthBox.Text = "10";
        Open2HeightBox.Text = "8";
        OpeningLayoutCombo.SelectedIndex = 1;
        CustomOpeningsExpander.IsExpanded = true;
        OpeningsExpander.IsExpanded = true;
        SyncOpeningLayoutPanels();
        RefreshLayout();
    }

    /// <summary>
    /// Recomputes the custom wall. It first uses the view model for the labels, then DrawPreview
    /// runs its own layout for the canvas.
    /// </summary>
    private void RefreshLayout()
    {
        // Unlike the other refresh methods, this one is guarded only by IsLoaded, so all calls
        // made before Loaded do nothing.
        if (!IsLoaded)
        {
            return;
        }

        if (!TryParse(LengthBox.Text, out var lengthFt) ||
            !TryParse(HeightBox.Text, out var heightFt) ||
            !TryParse(WasteBox.Text, out var wastePercent))
        {
            SummaryLabel.Text = "Check numeric fields (length, height, waste).";
            SheetCountLabel.Text = "Sheets: —";
            OrderLineLabel.Text = string.Empty;
            PreviewCanvas.Children.Clear();
            WallsJobDetails.ViewDetailLines = "Check numeric fields (length, height, waste).";
            return;
        }

        // This is the same length-then-height limit check as the garage tab.
        var planErr = BuilderInputLimits.ValidatePlanFeet(lengthFt, "Length")
            ?? BuilderInputLimits.ValidateWallHeightFeet(heightFt);
        if (planErr != null)
        {
            SummaryLabel.Text = planErr;
            SheetCountLabel.Text = "Sheets: —";
            OrderLineLabel.Text = string.Empty;
            PreviewCanvas.Children.Clear();
            WallsJobDetails.ViewDetailLines = SummaryLabel.Text;
            return;
        }

        _walls.WallLengthFeet = lengthFt;
        _walls.WallHeightFeet = heightFt;
        _walls.WastePercent = wastePercent;
        _walls.StockIndex = StockCombo.SelectedIndex;
        _walls.MaterialIndex = MaterialCombo.SelectedIndex;
        _walls.DirectionIndex = DirectionCombo.SelectedIndex;
        _walls.UseHalfSheetStagger = StaggerCheck.IsChecked == true;

        string? openingDesc = null;
        if (UseOpeningsCheck.IsChecked == true)
        {
            // Opening errors stop the whole refresh. The message is shown in the summary and as
            // the section's view details.
            var parsed = BuildOpenings(lengthFt, heightFt);
            if (parsed.Error != null)
            {
                SummaryLabel.Text = parsed.Error;
                SheetCountLabel.Text = "Sheets: —";
                OrderLineLabel.Text = string.Empty;
                PreviewCanvas.Children.Clear();
                WallsJobDetails.ViewDetailLines = parsed.Error;
                return;
            }

            openingDesc = parsed.Description;
            _walls.Openings = parsed.List;
        }
        else
        {
            // With openings turned off, the view model gets an empty list, so openings from an
            // earlier refresh are dropped.
            _walls.Openings = Array.Empty<WallOpening>();
        }

        _walls.Recalculate();

        SummaryLabel.Text = _walls.SummaryText;
        SheetCountLabel.Text = _walls.SheetCountText;
        OrderLineLabel.Text = _walls.OrderLineText;

        // DrawPreview builds its own layout. If that layout is invalid, it overwrites the labels
        // set just above with its message.
        DrawPreview(lengthFt, heightFt, wastePercent);

        // The description comes from BuildOpenings. If it is blank, the generic "Openings: yes."
        // is shown instead.
        var openDetail = UseOpeningsCheck.IsChecked == true
            ? (string.IsNullOrWhiteSpace(openingDesc) ? "Openings: yes." : openingDesc)
            : "Openings: none.";
        WallsJobDetails.ViewDetailLines = string.Join(
            Environment.NewLine,
            new[] { SummaryLabel.Text, openDetail });
    }

    /// <summary>
    /// Returns the openings, an error, or a description. Every error return carries an empty list
    /// and a null description.
    /// </summary>
    private (IReadOnlyList<WallOpening> List, string? Error, string? Description) BuildOpenings(
        double wallLengthFt,
        double wallHeightFt)
    {
        if (WallsUseEvenRowOpenings())
        {
            // The window count must be a whole number. Zero is allowed and negatives are rejected.
            if (!int.TryParse(WindowRowCountBox.Text, out var count) || count < 0)
            {
                return (Array.Empty<WallOpening>(), "Enter a whole-number window count (0 or more).", null);
            }

            if (!TryParse(WindowRowWidthBox.Text, out var openingWidthFt) ||
                !TryParse(WindowRowHeightBox.Text, out var openingHeightFt) ||
                !TryParse(WindowRowSillBox.Text, out var sillInches) ||
                !TryParse(WindowRowSpacingBox.Text, out var spacingFt))
            {
                return (
                    Array.Empty<WallOpening>(),
                    "Enter numeric width, height, sill (inches), and clear spacing (feet).",
                    null);
            }

            // The sill is entered in inches but passed in feet. For example, 36 in becomes 3 ft.
            var sillFt = sillInches / 12d;
            var rowInput = new WallOpeningRowLayout.EvenRowInput(
                wallLengthFt,
                wallHeightFt,
                count,
                openingWidthFt,
                openingHeightFt,
                sillFt,
                spacingFt);
            // The centred row builder may still reject the row, for example when it does not fit.
            // Its error is passed on unchanged.
            var rowResult = WallOpeningRowLayout.TryBuildCenteredRow(rowInput);
            if (rowResult.Error != null)
            {
                return (Array.Empty<WallOpening>(), rowResult.Error, null);
            }

            // The end jamb is computed only to describe the row. It is the clear wall left at each
            // end once the row is centred.
            var endJamb = WallOpeningRowLayout.SymmetricJambFeet(wallLengthFt, count, openingWidthFt, spacingFt);
            var desc = WallOpeningRowLayout.DescribeRow(rowInput, endJamb);
            return (rowResult.Openings, null, desc);
        }

        var list = new List<WallOpening>();
        // Entries with an invalid width or left edge are skipped silently, so the list can hold 0,
        // 1 or 2 openings.
        TryAddOpening(list, Open1LeftBox.Text, Open1WidthBox.Text, Open1HeightBox.Text, wallHeightFt);
        TryAddOpening(list, Open2LeftBox.Text, Open2WidthBox.Text, Open2HeightBox.Text, wallHeightFt);

        // Overlap is tested only when both openings were added. The message gives opening 1's
        // right edge in feet, which is RightInches / 12.
        if (list.Count == 2 && list[0].Overlaps(list[1]))
        {
            var endFt = list[0].RightInches / 12d;
            return (
                Array.Empty<WallOpening>(),
                "Opening 2 overlaps opening 1 — use a larger “from left” on opening 2 (leading edge after opening 1 ends). " +
                $"Opening 1 ends at {endFt:0.#}′ from the left.",
                null);
        }

        var manualDesc = list.Count > 0 ? $"{list.Count} manual opening(s)." : "Openings enabled but none entered.";
        return (list, null, manualDesc);
    }

    /// <summary>
    /// This uses double.TryParse directly, not the class's TryParse helper. It applies its own
    /// rules: a width greater than 0, a left edge of 0 or more, and a height that falls back to the
    /// wall height.
    /// </summary>
    private static void TryAddOpening(
        List<WallOpening> list,
        string leftText,
        string widthText,
        string heightText,
        double wallHeightFt)
    {
        if (!double.TryParse(widthText, out var w) || w <= 0)
        {
            return;
        }

        if (!double.TryParse(leftText, out var left) || left < 0)
        {
            return;
        }

        // A blank, non-numeric or non-positive height makes the opening full height. For example,
        // a blank height on an 8 ft wall gives an 8 ft opening.
        var h = wallHeightFt;
        if (!string.IsNullOrWhiteSpace(heightText) && double.TryParse(heightText, out var hParsed) && hParsed > 0)
        {
            h = hParsed;
        }

        // Manual openings always start at the floor (bottom 0) and extend up by h.
        list.Add(WallOpening.FromFeet(left, w, 0, h));
    }

    /// <summary>
    /// Builds a separate WallPanelLayout from the current controls only to draw the walls canvas.
    /// When stagger is on, it uses the default stagger offset for the chosen stock and direction.
    /// </summary>
    private void DrawPreview(double lengthFt, double heightFt, double waste)
    {
        var stock = PanelCatalog.StockFromIndex(StockCombo.SelectedIndex);
        var hang = DirectionCombo.SelectedIndex == 1 ? PanelHangDirection.Vertical : PanelHangDirection.Horizontal;
        var stagger = StaggerCheck.IsChecked == true ? WallPanelLayout.DefaultStaggerInches(stock, hang) : 0d;

        IReadOnlyList<WallOpening> openings = Array.Empty<WallOpening>();
        if (UseOpeningsCheck.IsChecked == true)
        {
            var parsed = BuildOpenings(lengthFt, heightFt);
            // An openings error clears the canvas and stops here. RefreshLayout has already
            // written that error to the labels.
            if (parsed.Error != null)
            {
                PreviewCanvas.Children.Clear();
                return;
            }

            openings = parsed.List;
        }

        var layout = WallPanelLayout.Layout(
            new WallLayoutInput(lengthFt, heightFt, stock, hang, stagger, openings),
            waste);

        if (!layout.IsValid)
        {
            // If the layout rejects the wall, its message replaces the summary. Without a message,
            // the existing summary text stays.
            SummaryLabel.Text = layout.Message ?? SummaryLabel.Text;
            SheetCountLabel.Text = "Sheets: —";
            OrderLineLabel.Text = string.Empty;
            PreviewCanvas.Children.Clear();
            return;
        }

        var (viewW, viewH) = PreviewBudget(WallsPreviewScroller);
        WallPreviewRenderer.Render(PreviewCanvas, layout, viewW, viewH);
    }

    /// <summary>
    /// Works out a drawing area from the scroller, minus 20 px across and 12 px down for margins.
    /// The width is clamped to at most 520 px, and a width below 320 or NaN becomes 520. For
    /// example, ActualWidth 400 gives 380, and ActualWidth 300 gives 520.
    /// </summary>
    private static (double Width, double Height) PreviewBudget(ScrollViewer scroller)
    {
        var w = scroller.ActualWidth - 20;
        var h = scroller.ActualHeight - 12;
        if (double.IsNaN(w) || w < 320)
        {
            w = 520;
        }
        else
        {
            w = Math.Min(w, 520);
        }

        if (double.IsNaN(h) || h < 120)
        {
            // A height below 120 px, such as from an unmeasured scroller, becomes 0. Otherwise the
            // height is capped at 400. For example, ActualHeight 500 gives 400.
            h = 0;
        }
        else
        {
            h = Math.Min(h, 400);
        }

        return (w, h);
    }

    private void GaragePreviewHost_OnSizeChanged(object sender, SizeChangedEventArgs e)
    {
        // A size change redraws only while this tab is selected. Hidden tabs are refreshed when
        // the tab is switched instead.
        if (!IsLoaded || MainTabs.SelectedIndex != 0)
        {
            return;
        }

        RefreshGarageExample();
    }

    private void WallsPreviewHost_OnSizeChanged(object sender, SizeChangedEventArgs e)
    {
        if (!IsLoaded || MainTabs.SelectedIndex != 1)
        {
            return;
        }

        RefreshLayout();
    }

    private void FloorPreviewHost_OnSizeChanged(object sender, SizeChangedEventArgs e)
    {
        if (!IsLoaded || MainTabs.SelectedIndex != 2)
        {
            return;
        }

        RefreshFloorLayout();
    }

    private void DeckPreviewHost_OnSizeChanged(object sender, SizeChangedEventArgs e)
    {
        if (!IsLoaded || MainTabs.SelectedIndex != 3)
        {
            return;
        }

        RefreshDeckLayout();
    }

    private void RoofPreviewHost_OnSizeChanged(object sender, SizeChangedEventArgs e)
    {
        if (!IsLoaded || MainTabs.SelectedIndex != 4)
        {
            return;
        }

        RefreshRoofLayout();
    }

    private static bool TryParse(string text, out double value)
    {
        // Negative values are rejected as well as non-numeric text, but 0 passes. double.TryParse
        // without a format provider uses the current culture's number format.
        value = 0;
        return double.TryParse(text, out value) && value >= 0;
    }

    private void RefreshLicenseStatusLabel()
    {
        if (LicenseStatusLabel == null)
        {
            return;
        }

        var license = LicenseService.Instance;
        // Initialize runs before every status read, both at startup and after the Help dialog
        // closes.
        license.Initialize();
        LicenseStatusLabel.Text = license.GetStatusUiText();
    }

    private void OnHelpClick(object sender, RoutedEventArgs e)
    {
        var help = new HelpWindow { Owner = this };
        // ShowDialog blocks until Help closes. The license label is then re-read, so it shows the
        // license state at that moment.
        help.ShowDialog();
        RefreshLicenseStatusLabel();
    }

    private void OnPrintTabClick(object sender, RoutedEventArgs e)
    {
        PrintActiveTab(preferPdf: false);
    }

    private void OnPdfTabClick(object sender, RoutedEventArgs e)
    {
        PrintActiveTab(preferPdf: true);
    }

    private void PrintActiveTab(bool preferPdf)
    {
        // Commits the visible section first so the report header uses the job values as just
        // typed.
        CommitJobDetailsForPrint();

        var report = BuildActiveTabReport();
        // Each tab index maps to its preview canvas. An index outside 0–5 prints without a visual.
        UIElement? visual = MainTabs.SelectedIndex switch
        {
            0 => GaragePanelCanvas,
            1 => PreviewCanvas,
            2 => FloorPanelCanvas,
            3 => DeckPanelCanvas,
            4 => RoofPanelCanvas,
            5 => ShedPanelCanvas,
            _ => null,
        };

        TabPrintService.Print(report, visual, this, preferPdf);
    }

    private void CommitJobDetailsForPrint()
    {
        JobDetailsSectionForTab(MainTabs.SelectedIndex)?.CommitToJob();
    }

    /// <summary>
    /// The tab order is fixed: garage, walls, floor, deck, roof, shed. Any other index returns
    /// null, so the callers' ?. skips committing or refreshing.
    /// </summary>
    private JobDetailsSection? JobDetailsSectionForTab(int tabIndex) =>
        tabIndex switch
        {
            0 => GarageJobDetails,
            1 => WallsJobDetails,
            2 => FloorJobDetails,
            3 => DeckJobDetails,
            4 => RoofJobDetails,
            5 => ShedJobDetails,
            _ => null,
        };

    /// <summary>
    /// Run first by each tab's refresh, so until it reaches its success path a print shows no
    /// result, not the last valid one.
    /// </summary>
    private static void ClearTabReport(
        ref string viewDetails,
        ref string countLine,
        ref string orderLine,
        JobDetailsSection section,
        string emptyCountLine = "Sheets: —")
    {
        // The section's on-screen view details are reset as well, so they match the cleared cache.
        viewDetails = "—";
        countLine = emptyCountLine;
        orderLine = string.Empty;
        section.ViewDetailLines = viewDetails;
    }

    private void SyncJobDetailsUiForSelectedTab()
    {
        // Reloads the selected section from the shared job record.
        JobDetailsSectionForTab(MainTabs.SelectedIndex)?.RefreshFromJob();
    }

    private TabViewReport BuildActiveTabReport()
    {
        // Each tab's cached detail text is split on newlines, with empty lines dropped. The walls
        // tab uses its live labels, or the summary when its section has no view details. The
        // default arm covers index 5 and any other index, so those print as the shed.
        return MainTabs.SelectedIndex switch
        {
            0 => new TabViewReport(
                BuilderTabKind.GarageExample,
                "Garage Gable",
                _job,
                _garageViewDetails.Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries),
                _garageSheetLine,
                _garageOrderLine,
                ProductDisclaimer.OnePageFooter(
                    "This view: wall panel layout and sheet counts with optional openings and stagger — not studs, headers, or shear design.")),
            1 => new TabViewReport(
                BuilderTabKind.Walls,
                "Custom wall",
                _job,
                (WallsJobDetails.ViewDetailLines ?? SummaryLabel.Text).Split(
                    Environment.NewLine,
                    StringSplitOptions.RemoveEmptyEntries),
                SheetCountLabel.Text,
                OrderLineLabel.Text,
                ProductDisclaimer.OnePageFooter(
                    "This view: wall panel layout and sheet counts with optional openings and stagger — not studs, headers, or shear design.")),
            2 => new TabViewReport(
                BuilderTabKind.Floor,
                "Floor — underlayment",
                _job,
                _floorViewDetails.Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries),
                _floorSheetLine,
                _floorOrderLine,
                ProductDisclaimer.OnePageFooter(
                    "Floor underlayment layout and sheet counts only — not joist direction, leveling, moisture barriers, or manufacturer install requirements.")),
            3 => new TabViewReport(
                BuilderTabKind.Deck,
                "Deck — boards",
                _job,
                _deckViewDetails.Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries),
                _deckBoardLine,
                _deckOrderLine,
                ProductDisclaimer.OnePageFooter(
                    "Deck board layout and optional railing counts from plan dimensions — not joists, ledger, footings, or code. Board gaps are not subtracted; add waste. Railing is a plan estimate only; verify guard rules locally.")),
            4 => new TabViewReport(
                BuilderTabKind.Roof,
                "Roof — sheathing",
                _job,
                _roofViewDetails.Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries),
                _roofSheetLine,
                _roofOrderLine,
                ProductDisclaimer.OnePageFooter(
                    "Roof sheathing layout on developed rectangular face(s) only — not rafters, trusses, drip edge, ice barrier, hips, valleys, dormers, or code. One plane = one sloped face; two equal planes = symmetric gable (two identical faces, both in the sheet count).")),
            _ => new TabViewReport(
                BuilderTabKind.Shed,
                "Shed — sheathing total",
                _job,
                _shedViewDetails.Split(Environment.NewLine, StringSplitOptions.RemoveEmptyEntries),
                _shedSheetLine,
                _shedOrderLine,
                ProductDisclaimer.OnePageFooter(
                    "Rectangular shed sheathing totals only — floor (optional), four walls, gable triangles when gable roof, and roof faces. Sheets only — plywood/OSB panel sheathing (walls, floor, roof); not board siding, T1-11, or framing layout. Not skids, windows, trim, or code. One door opening optional; other faces plain.")),
        };
    }
}
