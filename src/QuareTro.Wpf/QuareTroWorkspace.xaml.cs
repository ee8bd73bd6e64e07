/*
 * Connects the workspace's MainViewModel to mouse and keyboard input. Pressing a handle on the
 * coverage preview canvas sets a move or resize flag and captures the mouse. Each mouse move turns
 * the pixel delta into feet through the view model and reports it, and button-up or leaving with
 * the button released ends the drag. The parts grid restores its stored column order and widths
 * when it loads, saves them again when the user reorders or resizes columns, and makes Tab and
 * Enter step through editable cells. A wait cursor follows the view model's optimization-running
 * flag.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using QuareTro.Wpf.ViewModels;

namespace QuareTro.Wpf;

public partial class QuareTroWorkspace
{
    /// <summary>
    /// At most one of the two drag flags is true; both are false when no drag is in progress.
    /// </summary>
    private bool _isDraggingCombinedRect;
    private bool _isResizingCombinedRect;
    /// <summary>
    /// Last canvas point that was applied, so each move reports only the increment since then.
    /// </summary>
    private Point _lastCoverageDragPoint;
    /// <summary>
    /// Stops width handlers being added twice over repeated Loaded events; Unloaded clears it.
    /// </summary>
    private bool _partsGridWidthHooksAttached;
    /// <summary>
    /// Set while stored widths are being applied, so the width-change handler does not save them
    /// straight back.
    /// </summary>
    private bool _applyingPartsGridLayout;

    /// <summary>
    /// The descriptor gives value-change notifications for DataGridColumn.Width.
    /// </summary>
    private static readonly System.ComponentModel.DependencyPropertyDescriptor ColumnWidthDescriptor =
        System.ComponentModel.DependencyPropertyDescriptor.FromProperty(DataGridColumn.WidthProperty, typeof(DataGridColumn));

    public QuareTroWorkspace()
    {
        QuareTroWpfBootstrap.EnsureInitialized();
        InitializeComponent();
        DataContext = new MainViewModel();
        // In the cabinet-logic host, the workspace switches to a white background with fixed
        // foreground and border colors.
        if (QuareTroWpfBootstrap.IsCabinetLogicHost)
            ApplyEmbeddedLightChrome();
        Loaded += OnLoaded;
    }

    private void ApplyEmbeddedLightChrome()
    {
        Background = Brushes.White;
        Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#1F2937"));
        NavPanel.Background = Brushes.White;
        NavPanel.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#D1D5DB"));
        NavPanel.BorderThickness = new Thickness(1);
    }

    public MainViewModel ViewModel => (MainViewModel)DataContext;

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        // Loaded fires again each time the workspace is re-added to the tree, so the handler is
        // removed first and never attached twice.
        ViewModel.PropertyChanged -= ViewModel_PropertyChanged;
        ViewModel.PropertyChanged += ViewModel_PropertyChanged;
    }

    /// <summary>
    /// Mouse.OverrideCursor applies to the whole application, so the wait cursor shows over every
    /// window until the flag clears.
    /// </summary>
    private void ViewModel_PropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs args)
    {
        if (args.PropertyName != nameof(MainViewModel.IsOptimizationWorkRunning))
            return;
        Mouse.OverrideCursor = ViewModel.IsOptimizationWorkRunning ? Cursors.Wait : null;
    }

    /// <summary>
    /// Starts a move drag. Outside combined-room mode the event is left unhandled.
    /// </summary>
    private void CombinedRectMoveHandle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        if (!ViewModel.IsCombinedRoom)
            return;

        _isDraggingCombinedRect = true;
        _isResizingCombinedRect = false;
        _lastCoverageDragPoint = e.GetPosition(CoveragePreviewCanvas);
        ViewModel.SetCombinedRoomPointerActive(true);
        ViewModel.BeginCombinedRoomDrag();
        // Capturing on the canvas keeps moves and the button-up arriving when the pointer leaves
        // the handle.
        CoveragePreviewCanvas.CaptureMouse();
        e.Handled = true;
    }

    private void CombinedRectResizeHandle_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        if (!ViewModel.IsCombinedRoom)
            return;

        _isDraggingCombinedRect = false;
        _isResizingCombinedRect = true;
        _lastCoverageDragPoint = e.GetPosition(CoveragePreviewCanvas);
        ViewModel.SetCombinedRoomPointerActive(true);
        ViewModel.BeginCombinedRoomDrag();
        CoveragePreviewCanvas.CaptureMouse();
        e.Handled = true;
    }

    private void CoveragePreviewCanvas_MouseMove(object sender, MouseEventArgs e)
    {
        if (!_isDraggingCombinedRect && !_isResizingCombinedRect)
            return;

        var currentPoint = e.GetPosition(CoveragePreviewCanvas);
        var dxPx = currentPoint.X - _lastCoverageDragPoint.X;
        var dyPx = currentPoint.Y - _lastCoverageDragPoint.Y;
        // Jitter below 0.01 px is ignored. The last point is not updated, so tiny movements add up
        // until they pass the threshold.
        if (Math.Abs(dxPx) < 0.01 && Math.Abs(dyPx) < 0.01)
            return;

        var (feetPerPixelX, feetPerPixelY) = ViewModel.GetCoveragePreviewFeetPerPixel();
        // A non-positive scale skips the move; the last point stays put, so the delta carries over
        // to the next move.
        if (feetPerPixelX <= 0 || feetPerPixelY <= 0)
            return;

        // Example: 10 px at 0.05 feet per pixel gives 0.5 feet.
        var deltaFeetX = dxPx * feetPerPixelX;
        var deltaFeetY = dyPx * feetPerPixelY;

        if (_isResizingCombinedRect)
            ViewModel.UpdateCombinedRoomDragResize(deltaFeetX, deltaFeetY);
        else
            ViewModel.UpdateCombinedRoomDragMove(deltaFeetX, deltaFeetY);

        // Updated only after the view model has been told, so the next move sends just the new
        // delta.
        _lastCoverageDragPoint = currentPoint;
    }

    private void CoveragePreviewCanvas_MouseLeftButtonUp(object sender, MouseButtonEventArgs e) => EndCoverageDrag();

    /// <summary>
    /// Leaving with the button held keeps the drag going; leaving with it released ends the drag so
    /// the flags are not left set.
    /// </summary>
    private void CoveragePreviewCanvas_MouseLeave(object sender, MouseEventArgs e)
    {
        if (e.LeftButton != MouseButtonState.Pressed)
            EndCoverageDrag();
    }

    /// <summary>
    /// Ending more than once does nothing, since both button-up and mouse-leave can call this.
    /// </summary>
    private void EndCoverageDrag()
    {
        if (!_isDraggingCombinedRect && !_isResizingCombinedRect)
            return;

        _isDraggingCombinedRect = false;
        _isResizingCombinedRect = false;
        ViewModel.EndCombinedRoomDrag();

        if (CoveragePreviewCanvas.IsMouseCaptured)
            CoveragePreviewCanvas.ReleaseMouseCapture();
    }

    /// <summary>
    /// Handlers are removed before being added, so repeated Loaded events never attach them twice.
    /// Order and widths are applied before the width hooks are attached.
    /// </summary>
    private void PartsDataGrid_Loaded(object sender, RoutedEventArgs e)
    {
        if (sender is not DataGrid grid)
            return;

        grid.ColumnReordered -= PartsDataGrid_ColumnReordered;
        grid.ColumnReordered += PartsDataGrid_ColumnReordered;
        grid.PreviewKeyDown -= PartsDataGrid_PreviewKeyDown;
        grid.PreviewKeyDown += PartsDataGrid_PreviewKeyDown;
        ApplyPersistedPartsGridColumnOrder(ViewModel.GetPersistedPartsGridColumnOrder());
        ApplyPersistedPartsGridColumnWidths(ViewModel.GetPersistedPartsGridColumnWidths());
        EnsurePartsGridColumnWidthHooks();
    }

    private void PartsDataGrid_PreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (sender is not DataGrid grid)
            return;
        if (e.Key is not Key.Tab and not Key.Enter)
            return;

        // Enter always moves forward, even with Shift held; only Shift+Tab moves back.
        var forward = e.Key == Key.Enter || (e.Key == Key.Tab && (Keyboard.Modifiers & ModifierKeys.Shift) != ModifierKeys.Shift);
        // The key is marked handled only when a move happened; otherwise the grid's default
        // handling runs.
        if (TryAdvancePartsGridCell(grid, forward))
            e.Handled = true;
    }

    /// <summary>
    /// Pending cell and row edits are committed first, so the typed value is kept before the
    /// current cell changes.
    /// </summary>
    private static bool TryAdvancePartsGridCell(DataGrid grid, bool forward)
    {
        grid.CommitEdit(DataGridEditingUnit.Cell, true);
        grid.CommitEdit(DataGridEditingUnit.Row, true);

        // Sorting by DisplayIndex follows the order the user sees. Hidden and read-only columns
        // are skipped.
        var editableColumns = grid.Columns.Where(c => c.Visibility == Visibility.Visible && !c.IsReadOnly).OrderBy(c => c.DisplayIndex).ToList();
        if (editableColumns.Count == 0)
            return false;

        var currentColumn = grid.CurrentColumn ?? editableColumns[0];
        // IndexOf returns -1 for a column not in the list, such as a read-only one, and that is
        // treated as the first column.
        var currentCol = Math.Max(0, editableColumns.IndexOf(currentColumn));
        // The row comes from the selection, then from the current cell's item, then defaults to 0.
        var rowIndex = grid.SelectedIndex;
        if (rowIndex < 0 && grid.CurrentCell.Item is not null)
            rowIndex = grid.Items.IndexOf(grid.CurrentCell.Item);
        if (rowIndex < 0)
            rowIndex = 0;

        var nextCol = currentCol;
        var nextRow = rowIndex;
        // Example: forward from the last editable column of row 2 wraps to column 0 of row 3.
        // Backward from column 0 of row 0 gives row -1, which returns false below.
        if (forward)
        {
            nextCol++;
            if (nextCol >= editableColumns.Count)
            {
                nextCol = 0;
                nextRow++;
            }
        }
        else
        {
            nextCol--;
            if (nextCol < 0)
            {
                nextCol = editableColumns.Count - 1;
                nextRow--;
            }
        }

        if (nextRow < 0)
            return false;
        if (nextRow > grid.Items.Count)
            return false;

        // A row equal to Items.Count is one past the last item. It is accepted only when users may
        // add rows, and the move then targets the new-item placeholder.
        if (nextRow == grid.Items.Count)
        {
            if (!grid.CanUserAddRows)
                return false;

            grid.SelectedIndex = nextRow;
            grid.CurrentCell = new DataGridCellInfo(CollectionView.NewItemPlaceholder, editableColumns[nextCol]);
        }
        else
        {
            var nextItem = grid.Items[nextRow];
            grid.SelectedIndex = nextRow;
            grid.CurrentCell = new DataGridCellInfo(nextItem, editableColumns[nextCol]);
            grid.ScrollIntoView(nextItem, editableColumns[nextCol]);
        }

        // BeginEdit is deferred to the dispatcher so it runs after this key handler returns. The
        // IsValid check skips it if no valid cell was set.
        grid.Dispatcher.BeginInvoke(new Action(() =>
        {
            if (grid.CurrentCell.IsValid)
                grid.BeginEdit();
        }), System.Windows.Threading.DispatcherPriority.Input);
        return true;
    }

    /// <summary>
    /// Saves the column keys in their current DisplayIndex order.
    /// </summary>
    private void PartsDataGrid_ColumnReordered(object sender, DataGridColumnEventArgs e)
    {
        var order = GetKeyedUserPartsColumns().OrderBy(kvp => kvp.Value.DisplayIndex).Select(kvp => kvp.Key)
            .ToList();
        ViewModel.PersistPartsGridColumnOrder(order);
    }

    /// <summary>
    /// Maps stable string keys to the six named columns; the same keys are used to store both order
    /// and widths.
    /// </summary>
    private IReadOnlyDictionary<string, DataGridColumn> GetKeyedUserPartsColumns() =>
        new Dictionary<string, DataGridColumn>(StringComparer.Ordinal)
        {
            ["Name"] = PartsColName,
            ["GroupTag"] = PartsColGroupTag,
            ["Dim1"] = PartsColDim1,
            ["Dim2"] = PartsColDim2,
            ["Qty"] = PartsColQty,
            ["Material"] = PartsColMaterial
        };

    private void ApplyPersistedPartsGridColumnOrder(IReadOnlyList<string> order)
    {
        // A stored order that fails validation is ignored, leaving the columns in their existing
        // order.
        if (!PartsGridColumnIds.IsValidOrder(order))
            return;

        var columns = GetKeyedUserPartsColumns();
        if (columns.Count != PartsGridColumnIds.DefaultOrder.Length)
            return;

        // Each key's position in the stored list becomes its column's DisplayIndex.
        for (var i = 0; i < order.Count; i++)
            columns[order[i]].DisplayIndex = i;
    }

    private void ApplyPersistedPartsGridColumnWidths(IReadOnlyDictionary<string, double> widths)
    {
        if (!PartsGridColumnIds.IsValidWidths(widths))
            return;

        var columns = GetKeyedUserPartsColumns();
        // The finally block resets the flag even if setting a width throws.
        _applyingPartsGridLayout = true;
        try
        {
            foreach (var (key, col) in columns)
            {
                // Columns without a stored width keep their current width.
                if (widths.TryGetValue(key, out var w))
                    col.Width = new DataGridLength(w);
            }
        }
        finally
        {
            _applyingPartsGridLayout = false;
        }
    }

    private void EnsurePartsGridColumnWidthHooks()
    {
        if (_partsGridWidthHooksAttached)
            return;

        foreach (var col in GetKeyedUserPartsColumns().Values)
        {
            // Each of the six columns gets its own width-change handler.
            ColumnWidthDescriptor.AddValueChanged(col, PartsGridColumnWidth_ValueChanged);
        }

        _partsGridWidthHooksAttached = true;
    }

    /// <summary>
    /// The property descriptor holds its handlers strongly, so they are taken off while the grid is
    /// out of the tree and attached again on its next Loaded.
    /// </summary>
    private void PartsDataGrid_Unloaded(object sender, RoutedEventArgs e)
    {
        foreach (var col in GetKeyedUserPartsColumns().Values)
        {
            ColumnWidthDescriptor.RemoveValueChanged(col, PartsGridColumnWidth_ValueChanged);
        }

        _partsGridWidthHooksAttached = false;
    }

    /// <summary>
    /// Any user width change saves the widths of every column at once.
    /// </summary>
    private void PartsGridColumnWidth_ValueChanged(object? sender, EventArgs e)
    {
        if (_applyingPartsGridLayout)
            return;
        PersistPartsGridColumnWidthsFromUi();
    }

    private void PersistPartsGridColumnWidthsFromUi()
    {
        var widths = new Dictionary<string, double>(StringComparer.Ordinal);
        foreach (var (key, col) in GetKeyedUserPartsColumns())
        {
            var stored = GetPersistableColumnWidth(col);
            if (stored is { } w)
                widths[key] = w;
        }

        // Nothing is saved when no column yields a usable width.
        if (widths.Count > 0)
            ViewModel.PersistPartsGridColumnWidths(widths);
    }

    /// <summary>
    /// An absolute width is preferred; star or auto widths fall back to the rendered width. Both
    /// are rounded, for example 123.6 becomes 124. The result is null for a column with no width
    /// above 1, such as one not yet laid out.
    /// </summary>
    private static double? GetPersistableColumnWidth(DataGridColumn col)
    {
        if (col.Width.IsAbsolute && col.Width.Value > 0)
            return Math.Round(col.Width.Value);
        if (col.ActualWidth > 1)
            return Math.Round(col.ActualWidth);
        return null;
    }

    private void ShowPartColumnHelp_Click(object sender, RoutedEventArgs e)
    {
        const string help =
            "PARTS GRID — COLUMN WITH THE RENAMABLE HEADER\nThe second column uses whatever label you set in Settings → Global settings → Parts grid label column" +
            " (default \"Part #\"). Use it to tag rows — cabinet (Cab1), room (Kitchen), phase, PO #, etc." +
            " Rows that share a tag group together on cut lists and prints. Leave the header blank to revert to \"Part #\"." +
            "\n\nREORDER, RESIZE & SORT\nDrag a column header left or right to change order; drag the border between headers to change width." +
            " Both are saved for next time. If text feels cramped, drag the border wider.\nClick a column header to sort rows by that column (standard table behavior)." +
            "\n\nDATA ENTRY\nType in the grid (Tab or Enter moves to the next column; Shift+Tab goes back). Paste from Excel, or use Import Parts List for a CSV/text file.";
        // The help text is shown in a plain information message box rather than an InfoDialog.
        MessageBox.Show(help, "Parts grid", MessageBoxButton.OK, MessageBoxImage.Information);
    }
}
