using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Documents;
using QuareTro.Wpf.ViewModels;

namespace QuareTro.Wpf.Services;

/// <summary>
/// Builds a landscape print preview of sheet-goods layouts, one sheet per page with its numbered
/// part list underneath. Each sheet is handed to <see cref="SolidBoardLayoutPrintService"/> as a
/// single board, so both printouts share page frame, diagram, part list, preview and printing.
/// </summary>
public static class SheetLayoutPrintService
{
    public const string DocumentTitle = "Sheet layouts";

    public static void ShowPrintPreview(
        IReadOnlyList<MainViewModel.SheetLayoutViewModel> sheets,
        string header,
        string meta,
        Window? owner)
    {
        // With no sheets there is nothing to show, so no window opens.
        if (sheets.Count == 0)
            return;

        var doc = new FixedDocument();
        for (int i = 0; i < sheets.Count; i++)
        {
            var sheet = sheets[i];
            var board = ToPrintBoard(sheet, $"Sheet {i + 1} of {sheets.Count}");
            var details = new List<string> { board.Label };
            if (!string.IsNullOrWhiteSpace(sheet.MaterialSpecies))
                details.Add(sheet.MaterialSpecies);
            if (!string.IsNullOrWhiteSpace(sheet.DetailLine))
                details.Add(sheet.DetailLine);

            var boards = new[] { board };
            SolidBoardLayoutPrintService.AddLandscapePage(
                doc,
                SolidBoardLayoutPrintService.BuildHeaderLines(header, meta, string.Join("  ·  ", details)),
                SolidBoardLayoutPrintService.BuildBoardPageBody(boards, SolidBoardLayoutPrintService.ComputePageDiagramScale(boards)));
        }

        SolidBoardLayoutPrintService.ShowPreviewWindow(
            doc,
            DocumentTitle,
            "Landscape · one sheet per page · outline parts (saves ink) · numbered list under the sheet",
            owner);
    }

    /// <summary>
    /// Reads the sheet as the Layout tab draws it: the sheet rectangle at SheetOriginX/SheetOriginY
    /// with SheetRenderWidth × SheetRenderHeight standing for a SourceWidth × SourceHeight inch
    /// sheet, each part at X/Y with Width × Height in the same drawing units. The print board holds
    /// the sheet in inches with its parts numbered 1…n in the sheet's order.
    /// </summary>
    private static MainViewModel.SolidBoardLayoutViewModel ToPrintBoard(MainViewModel.SheetLayoutViewModel sheet, string fallbackLabel)
    {
        // A sheet without its drawn or inch size is taken as drawn in inches.
        double perInchX = sheet.SheetRenderWidth > 0 && sheet.SourceWidth > 0 ? sheet.SheetRenderWidth / sheet.SourceWidth : 1;
        double perInchY = sheet.SheetRenderHeight > 0 && sheet.SourceHeight > 0 ? sheet.SheetRenderHeight / sheet.SourceHeight : 1;
        var board = new MainViewModel.SolidBoardLayoutViewModel
        {
            Label = string.IsNullOrWhiteSpace(sheet.Label) ? fallbackLabel : sheet.Label,
            SourceBoardLengthInches = Math.Max(0.1, sheet.SourceWidth > 0 ? sheet.SourceWidth : sheet.SheetRenderWidth),
            SourceBoardWidthInches = Math.Max(0.1, sheet.SourceHeight > 0 ? sheet.SourceHeight : sheet.SheetRenderHeight)
        };

        foreach (var part in sheet.Parts)
        {
            board.Parts.Add(new MainViewModel.PartLayoutViewModel
            {
                PrintIndex = board.Parts.Count + 1,
                Id = part.Id,
                DisplaySizeLabel = part.DisplaySizeLabel,
                PrintX = (part.X - sheet.SheetOriginX) / perInchX,
                PrintY = (part.Y - sheet.SheetOriginY) / perInchY,
                PrintWidth = part.Width / perInchX,
                PrintHeight = part.Height / perInchY
            });
        }

        return board;
    }
}
