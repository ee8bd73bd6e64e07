/*
 * Prints sheet and solid-wood layouts, prints part labels, builds plain-text reports with
 * character-grid layout drawings, and merges imported CSV part rows into the Input list.
 * PrintLayouts uses IsSolidLayoutMode to choose the solid-stick or sheet print service.
 * PrintPartLabels opens a dialog bound to this view model, next to the public BuildPartLabelLines
 * and GetPartLabelPrintOptions members. Both reports group each board's or sheet's placements into
 * numbered table rows and then draw every placement into a character grid, stamped with that row
 * number. ApplyImportedRows either replaces or merges Parts, then adds stub library entries for
 * any new material names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using QuareTro.Models;
using QuareTro.Services;
using QuareTro.Wpf.Services;
using QuareTro.Wpf.Views;
using SolidBracketLayoutViewModel = QuareTro.Wpf.ViewModels.MainViewModel.SolidBracketLayoutViewModel;
using SheetLayoutViewModel = QuareTro.Wpf.ViewModels.MainViewModel.SheetLayoutViewModel;

namespace QuareTro.Wpf.ViewModels;

public partial class MainViewModel : ObservableObject
{
    /// <summary>
    /// Opens a print preview of every sheet on the Layout tab (sheet goods) or
    /// every stick (solid-wood runs, one per <see cref="LumberBracket"/>).
    /// </summary>
    [RelayCommand]
    private void PrintLayouts()
    {
        // Any exception from the print services or from resolving the owner window ends up in an
        // error message box instead of escaping the command.
        try
        {
            // The solid and sheet branches use different print services and sources, and each
            // branch returns on its own.
            if (IsSolidLayoutMode)
            {
                if (SolidBracketLayouts.Count == 0)
                {
                    MessageBox.Show("Run a solid-wood optimization first, then open the Layout tab.", "Print layouts", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                // ToList hands the print service a new list rather than the live
                // SolidBracketLayouts collection.
                var sticks = SolidBracketLayouts.ToList();
                SolidBoardLayoutPrintService.ShowPrintPreview(
                    sticks,
                    LayoutHeader,
                    LayoutMeta,
                    WpfDialogOwner.Resolve(null, null));
                return;
            }

            // An empty sheet list shows a hint instead of opening a blank preview.
            if (LayoutSheets.Count == 0)
            {
                MessageBox.Show("Run a sheet-goods optimization first, then open the Layout tab.", "Print layouts", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            var sheets = LayoutSheets.ToList();
            SheetLayoutPrintService.ShowPrintPreview(
                sheets,
                LayoutHeader,
                LayoutMeta,
                WpfDialogOwner.Resolve(null, null));
        }
        catch (Exception ex)
        {
            MessageBox.Show("Couldn't open layout print preview: " + ex.Message, "Print layouts", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    /// <summary>
    /// Opens the part-label preview and print dialog.
    /// </summary>
    [RelayCommand]
    private void PrintPartLabels()
    {
        try
        {
            // The window binds directly to this view model, so no separate state is copied into
            // it.
            var win = new PrintPartLabelsWindow { DataContext = this };
            // Application.Current can be null, in which case the candidate owner passed in is
            // null.
            WpfDialogOwner.ApplyTo(win, Application.Current?.MainWindow);
            // ShowDialog blocks until the label window closes, and any exception it raises is
            // caught below.
            win.ShowDialog();
        }
        catch (Exception ex)
        {
            MessageBox.Show("Couldn't open label print: " + ex.Message, "Print part labels", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    /// <summary>
    /// Maps a placed sheet part back to its Input-tab row by base name and laid-out dimensions.
    /// </summary>
    private PartRow? FindPartRowForPlacedPart(Part p)
    {
        // The 1e-5 tolerance absorbs floating-point noise from layout math; for example, 23.999999
        // and 24 count as equal.
        static bool Nearly(double a, double b) => Math.Abs(a - b) < 1e-5;

        // Placed ids are reduced to a base name, which must equal the row name ignoring case.
        var baseName = PartLabelPrintService.BaseNameFromPartId(p.Id);
        foreach (var row in Parts)
        {
            if (string.IsNullOrWhiteSpace(row.Name))
            {
                continue;
            }

            if (!string.Equals(row.Name, baseName, StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            // With InputLengthThenWidthForSheetParts set, the row's fields are read swapped; for
            // example, row Width 12 and Height 30 are compared against a placed part of 30 x 12.
            var wDisplay = InputLengthThenWidthForSheetParts ? row.Height : row.Width;
            var hDisplay = InputLengthThenWidthForSheetParts ? row.Width : row.Height;
            // Both dimensions must match in this orientation, and the first matching row in Parts
            // order wins.
            if (Nearly(p.Width, wDisplay) && Nearly(p.Height, hDisplay))
            {
                return row;
            }
        }

        // Null makes BuildPartLabelLines fall back to the base name and leave group tag and row
        // material empty.
        return null;
    }

    /// <summary>
    /// Returns one label line per placed part on every sheet of the last run (with its sheet number), or one per
    /// quantity of each Input row when there is no run. Material comes from the placed part when set, otherwise
    /// from the matched Input row.
    /// </summary>
    public IReadOnlyList<PartLabelPrintService.PartLabelLine> BuildPartLabelLines()
    {
        var lines = new List<PartLabelPrintService.PartLabelLine>();
        // The pattern handles a null result, null Sheets and an empty list alike, and all three
        // fall through to the Input-row path below.
        if (_lastOptimizationResult?.Sheets is { Count: > 0 } sheets)
        {
            for (var idx = 0; idx < sheets.Count; idx++)
            {
                // A sheet with null PlacedParts contributes no labels.
                foreach (var p in sheets[idx].PlacedParts ?? Enumerable.Empty<Part>())
                {
                    var row = FindPartRowForPlacedPart(p);
                    // The matched row's name, with its own casing, takes precedence over the name
                    // taken from the id.
                    var name = row?.Name ?? PartLabelPrintService.BaseNameFromPartId(p.Id);
                    // Placements with no usable name produce no label.
                    if (string.IsNullOrWhiteSpace(name))
                    {
                        continue;
                    }

                    var cut = FormatSheetPartCutSizeLabel(p.Width, p.Height);
                    // A species on the placed part wins; otherwise the matched row's material is
                    // used, or an empty string if there is no row.
                    var material = !string.IsNullOrWhiteSpace(p.MaterialSpecies)
                        ? p.MaterialSpecies!.Trim()
                        : row?.Material?.Trim() ?? string.Empty;
                    var groupTag = row?.PartGroupTag?.Trim() ?? string.Empty;
                    // The sheet number is 1-based: the first sheet in the result prints as 1.
                    lines.Add(new PartLabelPrintService.PartLabelLine(name, cut, material, groupTag, idx + 1));
                }
            }

            // Once a run exists, Input rows that were never placed get no labels.
            return lines;
        }

        foreach (var row in Parts)
        {
            // Rows with a blank name or a non-positive width, height or quantity yield no labels.
            if (string.IsNullOrWhiteSpace(row.Name) || row.Width <= 0 || row.Height <= 0 || row.Quantity <= 0)
            {
                continue;
            }

            // This uses the same axis swap as FindPartRowForPlacedPart, so the label shows the
            // size as laid out.
            var w = InputLengthThenWidthForSheetParts ? row.Height : row.Width;
            var h = InputLengthThenWidthForSheetParts ? row.Width : row.Height;
            var cut = FormatSheetPartCutSizeLabel(w, h);
            var material = row.Material?.Trim() ?? "";
            var groupTag = row.PartGroupTag?.Trim() ?? "";
            // Each unit of quantity gets its own line, so quantity 3 gives three identical labels,
            // each with a null sheet number because nothing has been placed.
            for (var q = 0; q < row.Quantity; q++)
            {
                lines.Add(new PartLabelPrintService.PartLabelLine(row.Name, cut, material, groupTag, null));
            }
        }

        return lines;
    }

    /// <summary>
    /// The sheet number appears only when the user option and CanPrintSheetNumbers are both true.
    /// </summary>
    public PartLabelPrintService.PartLabelPrintOptions GetPartLabelPrintOptions() =>
        new()
        {
            IncludePartName = LabelPrintIncludePartName,
            IncludeCutSize = LabelPrintIncludeCutSize,
            IncludeMaterial = LabelPrintIncludeMaterial,
            IncludeGroupTag = LabelPrintIncludeGroupTag,
            IncludeSheetNumber = LabelPrintIncludeSheetNumber && CanPrintSheetNumbers,
        };

    /// <summary>
    /// Builds a 78-column text report: totals first, then each bracket in width order, each board's
    /// parts table and drawing, and finally any unplaced parts.
    /// </summary>
    private static string BuildSolidReport(PackingResult result)
    {
        var sb = new System.Text.StringBuilder();
        sb.AppendLine("QuareTro Solid Wood Report");
        // DateTime.Now gives local time.
        sb.AppendLine($"Generated: {DateTime.Now:yyyy-MM-dd HH:mm}");
        sb.AppendLine(new string('=', 78));
        sb.AppendLine();

        // Totals count boards and placements across every bracket.
        var totalBoards = result.Brackets.Sum(b => b.Boards.Count);
        var totalParts = result.Brackets.Sum(b => b.Boards.SelectMany(s => s.PlacedParts).Count());
        sb.AppendLine($"Brackets: {result.Brackets.Count}    Boards: {totalBoards}    Parts placed: {totalParts}");
        // Yield is treated as a fraction, so 0.823 prints as 82.3%.
        sb.AppendLine($"Overall yield: {result.Yield * 100:0.0}%");
        sb.AppendLine();

        var bracketIdx = 1;
        // Bracket numbers follow ascending width, not the order in the result.
        foreach (var bracket in result.Brackets.OrderBy(b => b.Width))
        {
            // An unnamed bracket gets a width caption such as Width 3.5". This caption also serves
            // as the fallback material in the table.
            var name = string.IsNullOrWhiteSpace(bracket.Name) ? $"Width {bracket.Width:0.###}\"" : bracket.Name;
            // Bracket yield is shown as 100 minus its WastePercentage.
            sb.AppendLine($"Bracket {bracketIdx}: {name}  |  Stock {bracket.Width:0.###}\" x {bracket.BoardLength:0.###}\"  |  Yield {100 - bracket.WastePercentage:0.0}%");
            sb.AppendLine(new string('-', 78));

            var boardIdx = 1;
            foreach (var board in bracket.Boards)
            {
                sb.AppendLine($"  Board {boardIdx}/{bracket.Boards.Count}");
                sb.AppendLine($"  {Pad("#", 4)}{Pad("Part Name", 30)}{Pad("Width x Length", 18)}{Pad("Qty", 6)}Material");
                sb.AppendLine("  " + new string('-', 74));

                // Identical placements, with the same id, size and species, collapse into one
                // table row with a count. Rows are sorted by id ignoring case.
                var grouped = board.PlacedParts
                    .GroupBy(p => (p.Id, p.Width, p.Height, p.MaterialSpecies))
                    .OrderBy(g => g.Key.Id, StringComparer.OrdinalIgnoreCase)
                    .ToList();

                // A null species is stored as an empty string so that the per-placement lookup,
                // which normalizes the same way, finds the row number.
                var placementNumberByKey = new Dictionary<(string Id, double Width, double Height, string Mat), int>();
                for (var i = 0; i < grouped.Count; i++)
                {
                    var g = grouped[i];
                    var key = g.Key;
                    var sizeLabel = $"{key.Width:0.###} x {key.Height:0.###}";
                    var mat = string.IsNullOrWhiteSpace(key.MaterialSpecies) ? name : key.MaterialSpecies;
                    sb.AppendLine($"  {Pad((i + 1).ToString(), 4)}{Pad(key.Id, 30)}{Pad(sizeLabel, 18)}{Pad(g.Count().ToString(), 6)}{mat}");
                    placementNumberByKey[(key.Id, key.Width, key.Height, key.MaterialSpecies ?? string.Empty)] = i + 1;
                }

                sb.AppendLine();

                // When the board's X axis does not run along its length, X and Y are swapped so
                // that length is always horizontal in the drawing.
                var xAlongLength = IsSolidBoardXAxisLength(board, bracket.Width, bracket.BoardLength);
                var rects = new List<AsciiBoxRect>(board.PlacedParts.Count);
                foreach (var p in board.PlacedParts)
                {
                    var key = (p.Id, p.Width, p.Height, p.MaterialSpecies ?? string.Empty);
                    // A placement with no table row gets 0, and the drawing prints no number for
                    // 0.
                    var number = placementNumberByKey.TryGetValue(key, out var n) ? n : 0;
                    double drawX = xAlongLength ? p.X : p.Y;
                    double drawY = xAlongLength ? p.Y : p.X;
                    // The part's Height is drawn along the board length and its Width across it,
                    // while the label keeps Width x Height.
                    double drawW = p.Height;
                    double drawH = p.Width;
                    rects.Add(new AsciiBoxRect(drawX, drawY, drawW, drawH, number, $"{p.Width:0.##} x {p.Height:0.##}\""));
                }

                sb.AppendLine($"  Layout ({bracket.BoardLength:0.###}\" long x {bracket.Width:0.###}\" wide):");
                // The frame is board length wide and bracket width high. axesSwapped keeps the
                // compact label in the part's own Width x Height order.
                AppendAsciiBoxDrawing(sb, rects, bracket.BoardLength, bracket.Width, "  ", axesSwapped: true);
                sb.AppendLine();
                boardIdx++;
            }

            bracketIdx++;
        }

        // The unplaced section appears only when there are unplaced parts, sorted by id ignoring
        // case.
        if (result.UnplacedParts is { Count: > 0 })
        {
            sb.AppendLine(new string('=', 78));
            sb.AppendLine($"Unplaced parts: {result.UnplacedParts.Count}");
            foreach (var p in result.UnplacedParts.OrderBy(p2 => p2.Id, StringComparer.OrdinalIgnoreCase))
            {
                sb.AppendLine($"  {p.Id}  ({p.Width:0.###} x {p.Height:0.###})");
            }
        }

        return sb.ToString();
    }

    /// <summary>
    /// Builds a 108-column text report with one block per sheet: a header with size and stock
    /// material, a grouped parts table, guide-lane notes and a drawing.
    /// </summary>
    private string BuildSheetReport(PackingResult result)
    {
        var sb = new System.Text.StringBuilder();
        sb.AppendLine("QuareTro Sheet Report");
        sb.AppendLine($"Generated: {DateTime.Now:yyyy-MM-dd HH:mm}");
        sb.AppendLine(new string('=', 108));
        sb.AppendLine();

        for (var sheetIndex = 0; sheetIndex < result.Sheets.Count; sheetIndex++)
        {
            var sheet = result.Sheets[sheetIndex];
            // A sheet's custom size overrides the result-wide sheet size, for that sheet only.
            var sheetWidth = sheet.CustomWidth ?? result.SheetWidth;
            var sheetHeight = sheet.CustomHeight ?? result.SheetHeight;
            var sheetMaterial = BuildSheetStockMaterialCaption(sheet);
            sb.AppendLine($"Sheet {sheetIndex + 1}  |  {sheetWidth:0.###}\" x {sheetHeight:0.###}\"  |  Material: {sheetMaterial}");
            sb.AppendLine(new string('-', 108));
            sb.AppendLine($"{Pad("#", 4)}{Pad("Part Name", 32)}{Pad("Width x Length", 18)}{Pad("Qty", 6)}Material");
            sb.AppendLine(new string('-', 108));

            var grouped = sheet.PlacedParts
                .GroupBy(p => (p.Id, p.Width, p.Height, p.MaterialSpecies))
                .OrderBy(g => g.Key.Id, StringComparer.OrdinalIgnoreCase)
                .ToList();

            var placementNumberByKey = new Dictionary<(string Id, double Width, double Height, string Mat), int>();
            for (var i = 0; i < grouped.Count; i++)
            {
                var g = grouped[i];
                var key = g.Key;
                var sizeLabel = FormatSheetPartCutSizeLabel(key.Width, key.Height);
                // A part with no species falls back to the sheet's stock material caption.
                var mat = string.IsNullOrWhiteSpace(key.MaterialSpecies) ? sheetMaterial : key.MaterialSpecies;
                sb.AppendLine($"{Pad((i + 1).ToString(), 4)}{Pad(key.Id, 32)}{Pad(sizeLabel, 18)}{Pad(g.Count().ToString(), 6)}{mat}");
                placementNumberByKey[(key.Id, key.Width, key.Height, key.MaterialSpecies ?? string.Empty)] = i + 1;
            }

            sb.AppendLine();
            // Portrait sheets are drawn landscape; for example, a 48 x 96 sheet draws 96 wide and
            // 48 high, with each part's X/Y and width/height swapped to match.
            var applyPortraitDisplayAxisSwap = ShouldSwapPortraitSheetAxesForLayoutDisplay(sheetWidth, sheetHeight);
            var drawWidth = applyPortraitDisplayAxisSwap ? sheetHeight : sheetWidth;
            var drawHeight = applyPortraitDisplayAxisSwap ? sheetWidth : sheetHeight;
            var placementListRects = new List<AsciiBoxRect>(sheet.PlacedParts.Count);
            foreach (var p in sheet.PlacedParts)
            {
                var key = (p.Id, p.Width, p.Height, p.MaterialSpecies ?? string.Empty);
                var number = placementNumberByKey.TryGetValue(key, out var n) ? n : 0;
                var drawX = p.X;
                var drawY = p.Y;
                var drawW = p.Width;
                var drawH = p.Height;
                if (applyPortraitDisplayAxisSwap)
                {
                    drawX = p.Y;
                    drawY = p.X;
                    drawW = p.Height;
                    drawH = p.Width;
                }

                placementListRects.Add(new AsciiBoxRect(drawX, drawY, drawW, drawH, number,
                    FormatSheetPartCutSizeLabel(p.Width, p.Height)));
            }

            // FindClearGuideLine receives the drawing width and each box's horizontal span. Its
            // flag and position become the rip-lane note, and the vertical spans become the
            // crosscut-lane note.
            var (lengthClear, lengthLane) = FindClearGuideLine(
                drawWidth,
                placementListRects.Select(r => (r.X, r.X + r.Width)));
            var (widthClear, widthLane) = FindClearGuideLine(
                drawHeight,
                placementListRects.Select(r => (r.Y, r.Y + r.Height)));
            var longLaneNote = lengthClear ? $"clear full rip lane at X={lengthLane:0.###}\"" : "no clear full rip lane";
            var crossLaneNote = widthClear ? $"clear full crosscut lane at Y={widthLane:0.###}\"" : "no clear full crosscut lane";

            sb.AppendLine($"Layout ({drawWidth:0.###}\" x {drawHeight:0.###}\") — outer frame is full sheet; parts show # and cut size where space allows:");
            sb.AppendLine("(Monospace print: diagram width tuned for ~US Letter; use print scale % for larger detail.)");
            sb.AppendLine($"Guide lines: {longLaneNote}; {crossLaneNote}.");
            // Unlike the solid report, there is no indent, and the swap flag follows the portrait
            // decision.
            AppendAsciiBoxDrawing(sb, placementListRects, drawWidth, drawHeight, axesSwapped: applyPortraitDisplayAxisSwap);
            sb.AppendLine();
        }

        return sb.ToString();
    }

    /// <summary>
    /// Scales the sheet to 106 interior columns, with the vertical scale at half the horizontal,
    /// clamped to 10 to 40 interior rows. It draws each part as a box with its number and label,
    /// then appends the grid row by row.
    /// </summary>
    private static void AppendAsciiBoxDrawing(
        System.Text.StringBuilder sb,
        IReadOnlyList<AsciiBoxRect> rects,
        double sheetW,
        double sheetH,
        string indent = "",
        bool axesSwapped = false)
    {
        // A non-positive sheet size appends nothing.
        if (sheetW <= 0 || sheetH <= 0)
        {
            return;
        }

        const int cols = 106;
        var sx = cols / sheetW;
        var sy = sx / 2.0;

        // For example, a 96 x 48 sheet gives sx = 106/96 ≈ 1.104 and sy ≈ 0.552, so rows =
        // ceil(26.5) = 27, which is already within range.
        var rows = (int)Math.Ceiling(sheetH * sy);
        // Clamping recomputes sy so the sheet height exactly fills the chosen rows. A 96 x 3.5
        // board would give 2 rows, so it is raised to 10 with sy ≈ 2.857.
        if (rows < 10)
        {
            rows = 10;
            sy = rows / sheetH;
        }

        if (rows > 40)
        {
            rows = 40;
            sy = rows / sheetH;
        }

        // Two extra rows and columns hold the sheet frame around the interior.
        var outerW = cols + 2;
        var outerH = rows + 2;
        var grid = new char[outerH, outerW];
        for (var rr = 0; rr < outerH; rr++)
        {
            for (var cc = 0; cc < outerW; cc++)
            {
                grid[rr, cc] = ' ';
            }
        }

        DrawAsciiBox(grid, 0, 0, outerW - 1, outerH - 1);

        foreach (var r in rects)
        {
            // Part coordinates are offset by 1 to sit inside the frame, then rounded to the
            // nearest cell.
            var c0 = 1 + (int)Math.Round(r.X * sx);
            var r0 = 1 + (int)Math.Round(r.Y * sy);
            var c1 = 1 + (int)Math.Round((r.X + r.Width) * sx);
            var r1 = 1 + (int)Math.Round((r.Y + r.Height) * sy);
            // The clamps keep every box within interior rows and columns 1 to size-2, so part
            // boxes never overwrite the frame.
            if (c0 < 1)
            {
                c0 = 1;
            }

            if (r0 < 1)
            {
                r0 = 1;
            }

            if (c1 > outerW - 2)
            {
                c1 = outerW - 2;
            }

            if (r1 > outerH - 2)
            {
                r1 = outerH - 2;
            }

            // A tiny part still spans at least two distinct edge cells in each direction.
            if (c1 - c0 < 1)
            {
                c1 = c0 + 1;
            }

            if (r1 - r0 < 1)
            {
                r1 = r0 + 1;
            }

            // Boxes are drawn in list order, and shared edges merge into '+' through SetAsciiEdge.
            DrawAsciiBox(grid, c0, r0, c1, r1);

            var innerW = c1 - c0 - 1;
            var innerH = r1 - r0 - 1;

            var cutLabel = (r.CutSizeLabel ?? string.Empty).Trim();
            // The short label keeps the part's own width x height, as the cut label does.
            var dimOnly = axesSwapped ? $"{r.Height:0.##}x{r.Width:0.##}" : $"{r.Width:0.##}x{r.Height:0.##}";
            var visibleLine = string.Empty;
            // A label needs at least a 3x3 interior. The full cut label is tried first, then the
            // compact size, then the cut label truncated with an ellipsis; for example, with
            // innerW 6, "12 x 30\"" (8 chars) fails and "12x30" (5) fits.
            if (innerH >= 3 && innerW >= 3)
            {
                if (cutLabel.Length > 0 && cutLabel.Length <= innerW)
                {
                    visibleLine = cutLabel;
                }
                else if (dimOnly.Length <= innerW)
                {
                    visibleLine = dimOnly;
                }
                else
                {
                    if (cutLabel.Length > 0 && innerW >= 4)
                    {
                        // The result is innerW-1 characters plus the ellipsis, so it exactly fills
                        // the interior width.
                        visibleLine = cutLabel.Substring(0, Math.Max(0, innerW - 1)) + "…";
                    }
                }
            }

            var drawDim = visibleLine.Length > 0;

            var numStr = r.Number > 0 ? r.Number.ToString() : string.Empty;
            // The number needs an interior at least as wide as its digits and at least 2 rows
            // high. This guard also keeps the clamp bounds below from crossing.
            if (numStr.Length > 0 && innerW >= numStr.Length && innerH >= 2)
            {
                // With a label, the number goes on the first interior row and the label on the
                // second; otherwise the number is vertically centred.
                var rNum = drawDim
                    ? r0 + 1
                    : (r0 + r1) / 2;
                rNum = Math.Clamp(rNum, r0 + 1, r1 - 2);
                // Text is centred on the box, and the bounds test inside the loop drops any
                // characters that would land on or past an edge.
                var colStart = (c0 + c1) / 2 - (numStr.Length / 2);
                for (var i = 0; i < numStr.Length; i++)
                {
                    var cc = colStart + i;
                    if (cc > c0 && cc < c1 && rNum > r0 && rNum < r1)
                    {
                        grid[rNum, cc] = numStr[i];
                    }
                }
            }

            if (drawDim)
            {
                // drawDim implies at least 3 interior rows, so r0+2 is always a valid interior
                // row.
                var rDim = r0 + 2;
                rDim = Math.Clamp(rDim, r0 + 1, r1 - 2);
                var startCol = (c0 + c1) / 2 - (visibleLine.Length / 2);
                for (var i = 0; i < visibleLine.Length; i++)
                {
                    var cc = startCol + i;
                    if (cc > c0 && cc < c1 && rDim > r0 && rDim < r1)
                    {
                        grid[rDim, cc] = visibleLine[i];
                    }
                }
            }
        }

        // This runs after all boxes are drawn and replaces every border cell of the ASCII frame.
        OverlayUnicodeSheetOuterFrame(grid);

        // Each grid row is written with the indent prefix and its own line break.
        for (var rr = 0; rr < outerH; rr++)
        {
            sb.Append(indent);
            for (var cc = 0; cc < outerW; cc++)
            {
                sb.Append(grid[rr, cc]);
            }

            sb.AppendLine();
        }
    }

    /// <summary>
    /// Paints the sheet boundary with Unicode box corners and edges in place of +/-/| ASCII.
    /// </summary>
    private static void OverlayUnicodeSheetOuterFrame(char[,] grid)
    {
        var outerH = grid.GetLength(0);
        var outerW = grid.GetLength(1);
        // A grid smaller than 2x2 is left unchanged.
        if (outerH < 2 || outerW < 2)
        {
            return;
        }

        // Edges are drawn first and corners last, so the corner glyphs win.
        for (var cc = 1; cc < outerW - 1; cc++)
        {
            grid[0, cc] = '─';
            grid[outerH - 1, cc] = '─';
        }

        for (var rr = 1; rr < outerH - 1; rr++)
        {
            grid[rr, 0] = '│';
            grid[rr, outerW - 1] = '│';
        }

        grid[0, 0] = '┌';
        grid[0, outerW - 1] = '┐';
        grid[outerH - 1, 0] = '└';
        grid[outerH - 1, outerW - 1] = '┘';
    }

    /// <summary>
    /// Draws edges through SetAsciiEdge so that crossings become '+', forces all four corners to
    /// '+', and silently skips cells outside the grid.
    /// </summary>
    private static void DrawAsciiBox(char[,] grid, int x0, int y0, int x1, int y1)
    {
        var rows = grid.GetLength(0);
        var cols = grid.GetLength(1);
        for (var c = x0 + 1; c < x1; c++)
        {
            if (InBounds(rows, cols, y0, c))
            {
                SetAsciiEdge(grid, y0, c, '-');
            }

            if (InBounds(rows, cols, y1, c))
            {
                SetAsciiEdge(grid, y1, c, '-');
            }
        }

        for (var row = y0 + 1; row < y1; row++)
        {
            if (InBounds(rows, cols, row, x0))
            {
                SetAsciiEdge(grid, row, x0, '|');
            }

            if (InBounds(rows, cols, row, x1))
            {
                SetAsciiEdge(grid, row, x1, '|');
            }
        }

        if (InBounds(rows, cols, y0, x0))
        {
            grid[y0, x0] = '+';
        }

        if (InBounds(rows, cols, y0, x1))
        {
            grid[y0, x1] = '+';
        }

        if (InBounds(rows, cols, y1, x0))
        {
            grid[y1, x0] = '+';
        }

        if (InBounds(rows, cols, y1, x1))
        {
            grid[y1, x1] = '+';
        }
    }

    private static bool InBounds(int rows, int cols, int r, int c) => r >= 0 && r < rows && c >= 0 && c < cols;

    private static void SetAsciiEdge(char[,] grid, int r, int c, char ch)
    {
        // An existing '+' is kept, and a perpendicular edge turns the cell into '+'. Any other
        // character, including label text from an earlier box, is overwritten.
        var existing = grid[r, c];
        if (existing == '+')
        {
            return;
        }

        if ((existing == '|' && ch == '-') || (existing == '-' && ch == '|'))
        {
            grid[r, c] = '+';
            return;
        }

        grid[r, c] = ch;
    }

    /// <summary>
    /// Produces a fixed-width table cell. Too-long text is cut to width-1 and followed by a space,
    /// so Pad("12345", 4) gives "123 " and adjacent columns never run together.
    /// </summary>
    private static string Pad(string value, int width)
    {
        var safe = value ?? string.Empty;
        if (safe.Length >= width)
        {
            return safe[..(width - 1)] + " ";
        }

        return safe.PadRight(width);
    }

    private void ApplyImportedRows(IEnumerable<CsvImportPartRow> rows)
    {
        // Replace mode clears Parts and the material filter before any row is added.
        if (ReplacePartsOnImport)
        {
            Parts.Clear();
            MaterialNameFilter = string.Empty;
        }

        foreach (var row in rows)
        {
            // A merge match requires the same name ignoring case and width and height within 1e-6.
            var existing = Parts.FirstOrDefault(p => string.Equals(p.Name, row.Name, StringComparison.OrdinalIgnoreCase)
                                                   && Math.Abs(p.Width - row.Width) < 1e-6
                                                   && Math.Abs(p.Height - row.Height) < 1e-6);
            // In replace mode this branch is bypassed, so duplicate rows within one import are
            // added as separate rows.
            if (existing != null && !ReplacePartsOnImport)
            {
                // Merging adds the imported quantity and sets material only when the existing row
                // has none.
                existing.Quantity += row.Quantity;
                if (!string.IsNullOrWhiteSpace(row.MaterialSpecies) && string.IsNullOrWhiteSpace(existing.Material))
                {
                    existing.Material = row.MaterialSpecies;
                }

                continue;
            }

            Parts.Add(new PartRow
            {
                Name = row.Name,
                Width = row.Width,
                Height = row.Height,
                Quantity = row.Quantity,
                Material = row.MaterialSpecies ?? string.Empty
            });
        }

        // Every imported material label is considered for a library stub, including those from
        // merged rows.
        EnsureLibraryEntriesForImportedMaterials(rows.Select(r => r.MaterialSpecies));

        OnPropertyChanged(nameof(MaterialScopeMatchSummary));
    }

    /// <summary>Adds stub library rows so imported material names appear in the Materials tab; operator can refine rates and stock size.</summary>
    private void EnsureLibraryEntriesForImportedMaterials(IEnumerable<string> labels)
    {
        // Labels are trimmed, blanks are dropped, and duplicates differing only in case are
        // handled once.
        foreach (var raw in labels.Select(l => l?.Trim() ?? string.Empty)
                                  .Where(l => l.Length > 0)
                                  .Distinct(StringComparer.OrdinalIgnoreCase))
        {
            // Names already in the library, compared ignoring case, are left untouched.
            if (MaterialLibrary.Any(m => string.Equals(m.DisplayName, raw, StringComparison.OrdinalIgnoreCase)))
            {
                continue;
            }

            // Keywords are checked as substrings. A label counts as solid only if it has a solid
            // keyword and no sheet keyword: "White oak" becomes Solid Hardwood, "Maple ply"
            // becomes Sheet Stock, and unmatched names also default to Sheet Stock.
            var likelySolidStick = raw.Contains("maple", StringComparison.OrdinalIgnoreCase)
                || raw.Contains("oak", StringComparison.OrdinalIgnoreCase)
                || raw.Contains("walnut", StringComparison.OrdinalIgnoreCase)
                || raw.Contains("cherry", StringComparison.OrdinalIgnoreCase)
                || raw.Contains("poplar", StringComparison.OrdinalIgnoreCase)
                || raw.Contains("ash", StringComparison.OrdinalIgnoreCase)
                || raw.Contains("hardwood", StringComparison.OrdinalIgnoreCase)
                || raw.Contains("lumber", StringComparison.OrdinalIgnoreCase);
            var likelyManufacturedSheet = raw.Contains("ply", StringComparison.OrdinalIgnoreCase)
                || raw.Contains("mdf", StringComparison.OrdinalIgnoreCase)
                || raw.Contains("melamine", StringComparison.OrdinalIgnoreCase)
                || raw.Contains("veneer", StringComparison.OrdinalIgnoreCase)
                || raw.Contains("birch", StringComparison.OrdinalIgnoreCase);

            // Solid stubs get a thickness of 1 and no sheet size or trim. Sheet stubs get 0.75, 48
            // x 96 and 0.25 trim. Both get 0.125 kerf and zero cost.
            var entry = new MaterialOptionRow
            {
                DisplayName = raw,
                Category = likelySolidStick && !likelyManufacturedSheet ? "Solid Hardwood" : "Sheet Stock",
                CostPerBdFt = 0,
                ThicknessInches = likelySolidStick && !likelyManufacturedSheet ? 1 : 0.75,
                SheetWidth = likelySolidStick && !likelyManufacturedSheet ? 0 : 48,
                SheetHeight = likelySolidStick && !likelyManufacturedSheet ? 0 : 96,
                KerfInches = 0.125,
                EdgeTrimInches = likelySolidStick && !likelyManufacturedSheet ? 0 : 0.25,
                IsUserAdded = true,
            };
            InsertMaterialRow(entry);
        }
    }

    /// <summary>
    /// True when the sheet is taller than it is wide, so the layout is drawn with its long side across the page.
    /// </summary>
    private static bool ShouldSwapPortraitSheetAxesForLayoutDisplay(double sourceWidth, double sourceHeight) =>
        sourceHeight > sourceWidth;
}
