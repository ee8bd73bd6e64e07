/*
 * Models a floor-covering job and saves the app's material library and UI settings as JSON. The
 * room is a plain rectangle, an L with a notch cut at maximum X and minimum Y, or the union of the
 * main rectangle and a second rectangle (Rect B) placed by offsets. Area, hit test, bounding box,
 * preview geometry and estimate all read the same room fields. While a drag is pending, Rect B
 * comes from the pending drag fields, so an uncommitted drag already changes every derived value.
 * The floor preview walks a piece grid over the bounding box, keeps cells the hit test finds in
 * the room, and renders them to a frozen bitmap. Material rows are seeded, overlaid from the cost
 * file, kept sorted by insert and move, and saved on each relevant edit, while a loading flag
 * stops preference saves during LoadUiPreferences.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Windows;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Win32;
using QuareTro.Wpf.Services;

namespace QuareTro.Wpf.ViewModels;

public partial class MainViewModel : ObservableObject
{
    /// <summary>
    /// Clamps each stored side to between 1 foot and CoverageMaxRoomSideFeet, then shrinks the
    /// whole plan if its area is still over CoverageMaxRoomAreaSqFt. LoadUiPreferences calls it
    /// once the saved room fields are in place.
    /// </summary>
    private void ClampCoveragePlannerToSafePreviewLimits()
    {
        // Rect B's stored sides get the same 1-foot floor as the main room here, although
        // GetSecondaryRectFeet and the resize drag allow sides down to 0.1 foot.
        CoverageRoomLengthFeet = ClampCoverageRoomSideFeet(CoverageRoomLengthFeet);
        CoverageRoomWidthFeet = ClampCoverageRoomSideFeet(CoverageRoomWidthFeet);
        CoverageSecondRectLengthFeet = ClampCoverageRoomSideFeet(CoverageSecondRectLengthFeet);
        CoverageSecondRectWidthFeet = ClampCoverageRoomSideFeet(CoverageSecondRectWidthFeet);

        // The area follows the current shape: the notch is subtracted for an L, and the overlap is
        // counted once for a combined room. A pending drag supplies Rect B's values through
        // GetSecondaryRectFeet.
        double totalAreaSqFt = CalculateCoverageRoomAreaSqFt();
        if (totalAreaSqFt <= CoverageMaxRoomAreaSqFt) return;

        // Every length is multiplied by the square root of the area ratio, so the area shrinks by
        // the ratio itself. For example, with a limit of 2500 and an area of 10000 the scale is
        // sqrt(0.25) = 0.5, and a 100 x 100 ft room becomes 50 x 50 ft. The Math.Max guard only
        // stops a division by zero.
        double scale = Math.Sqrt(CoverageMaxRoomAreaSqFt / Math.Max(totalAreaSqFt, 1.0));
        CoverageRoomLengthFeet = ClampCoverageRoomSideFeet(CoverageRoomLengthFeet * scale);
        CoverageRoomWidthFeet = ClampCoverageRoomSideFeet(CoverageRoomWidthFeet * scale);
        CoverageSecondRectLengthFeet = ClampCoverageRoomSideFeet(CoverageSecondRectLengthFeet * scale);
        CoverageSecondRectWidthFeet = ClampCoverageRoomSideFeet(CoverageSecondRectWidthFeet * scale);
        // Offsets and notch sizes are scaled by the same factor so the shape keeps its
        // proportions. They are floored at 0 rather than 1 because a zero offset or a zero notch
        // is valid.
        CoverageSecondRectOffsetXFeet = Math.Max(0.0, CoverageSecondRectOffsetXFeet * scale);
        CoverageSecondRectOffsetYFeet = Math.Max(0.0, CoverageSecondRectOffsetYFeet * scale);
        CoverageLNotchWidthFeet = Math.Max(0.0, CoverageLNotchWidthFeet * scale);
        CoverageLNotchDepthFeet = Math.Max(0.0, CoverageLNotchDepthFeet * scale);
    }

    /// <summary>
    /// Clearing the image first means each early return below leaves the preview empty rather than
    /// showing an outdated drawing.
    /// </summary>
    private void BuildCoverageFloorPreview()
    {
        CoverageFloorPieces.Clear();
        CoverageFloorPreviewImage = null;
        var (boundsXInches, boundsYInches) = GetCoverageBoundsInches();
        // Direction 0 lays the piece length along X, the room length. Direction 1 turns the piece,
        // so its width runs along X.
        double pieceX = CoverageDirectionIndex == 0
            ? CoveragePieceLengthInches
            : CoveragePieceWidthInches;
        double pieceY = CoverageDirectionIndex == 0
            ? CoveragePieceWidthInches
            : CoveragePieceLengthInches;
        // Non-positive bounds or piece sizes give no drawing. This is a normal state, so no
        // message is set.
        if (boundsXInches <= 0 || boundsYInches <= 0 || pieceX <= 0 || pieceY <= 0)
        {
            return;
        }

        // Very small pieces are drawn at CoverageFloorPreviewMinPieceInches so the grid size stays
        // bounded. This changes only the drawing, not the estimate.
        pieceX = Math.Max(CoverageFloorPreviewMinPieceInches, pieceX);
        pieceY = Math.Max(CoverageFloorPreviewMinPieceInches, pieceY);
        // Worst-case cell count for the whole bounding box. For example, 240 x 180 inches with 48
        // x 6 inch pieces gives 5 columns and 30 rows, or 150 cells.
        double cellColumns = Math.Ceiling(boundsXInches / pieceX);
        double cellRows = Math.Ceiling(boundsYInches / pieceY);
        // A plan that is too large is refused before any drawing work is done. The estimate labels
        // do not depend on this preview, so they still update.
        if (cellColumns * cellRows > CoverageFloorPreviewMaxCellVisits)
        {
            StatusMessage = "Room/material size is too large for a piece-by-piece preview. Estimates still calculate; shrink the room or use larger pieces to see the layout drawing.";
            return;
        }

        // The bitmap size is the preview size in pixels, rounded up and kept at least 1.
        var previewDims = GetCoverageRoomPreviewDimensions();
        int previewWidth = Math.Max(1, (int)Math.Ceiling(previewDims.Width));
        int previewHeight = Math.Max(1, (int)Math.Ceiling(previewDims.Height));
        // The preview size is the bounds in feet times one scale factor, and the bounds in inches
        // are feet times 12. So scaleX and scaleY both equal that factor divided by 12, which
        // keeps the drawing undistorted.
        double scaleX = previewDims.Width / boundsXInches;
        double scaleY = previewDims.Height / boundsYInches;
        if (scaleX <= 0 || scaleY <= 0)
        {
            return;
        }

        // The pen and both brushes are frozen, so WPF can treat them as fixed resources while it
        // renders the drawing.
        var pen = new System.Windows.Media.Pen(
            new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(46, 58, 79)),
            0.6);
        pen.Freeze();
        // There are two fills: one for whole pieces lying fully in the room, and one for pieces
        // that are cut, either by the bounding box or by the room outline.
        var inRoomBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(210, 95, 129, 186));
        inRoomBrush.Freeze();
        var partialPieceBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(210, 206, 157, 84));
        partialPieceBrush.Freeze();

        var drawing = new System.Windows.Media.DrawingVisual();
        // drawn counts rectangles actually painted. cellsVisited counts every grid cell examined,
        // including cells skipped as outside the room, so the work stays capped even when few
        // pieces land inside.
        int drawn = 0;
        int cellsVisited = 0;
        bool limitReached = false;
        using (var dc = drawing.RenderOpen())
        {
            // The 0.001-inch tolerance stops floating-point drift in the summed y from adding a
            // near-zero row at the far edge. For example, a y of 179.9999999 against a 180-inch
            // bound does not start a new row.
            for (double y = 0; y < boundsYInches - 0.001; y += pieceY)
            {
                // The last row is trimmed to the space left in the bounding box.
                double pieceHeight = Math.Min(pieceY, boundsYInches - y);
                for (double x = 0; x < boundsXInches - 0.001; x += pieceX)
                {
                    cellsVisited++;
                    // Either cap ends the inner loop. The outer loop then stops on limitReached,
                    // and whatever was drawn so far is still rendered.
                    if (drawn >= CoverageFloorPreviewMaxPieces
                        || cellsVisited > CoverageFloorPreviewMaxCellVisits)
                    {
                        limitReached = true;
                        break;
                    }

                    double pieceWidth = Math.Min(pieceX, boundsXInches - x);
                    // A piece is partial when trimming made it more than 0.01 inch short on either
                    // axis.
                    bool isPartialPiece = pieceWidth < pieceX - 0.01 || pieceHeight < pieceY - 0.01;
                    double pieceRight = x + pieceWidth;
                    double pieceBottom = y + pieceHeight;
                    // The room is sampled at five points: four corners and the center. The right
                    // and bottom corners are moved 0.01 inch inward so they fall inside this piece
                    // rather than on the edge it shares with the next one, because the hit test
                    // counts boundary points as inside.
                    bool topLeft = IsPointInsideCoverageRoom(x, y);
                    bool topRight = IsPointInsideCoverageRoom(pieceRight - 0.01, y);
                    bool bottomLeft = IsPointInsideCoverageRoom(x, pieceBottom - 0.01);
                    bool bottomRight = IsPointInsideCoverageRoom(pieceRight - 0.01, pieceBottom - 0.01);
                    bool center = IsPointInsideCoverageRoom((x + pieceRight) / 2.0, (y + pieceBottom) / 2.0);

                    // Cells with no sample point in the room are skipped. They still count toward
                    // cellsVisited.
                    if (!(topLeft || topRight || bottomLeft || bottomRight || center))
                    {
                        continue;
                    }

                    // A piece that reaches past the room outline, such as one crossing the L notch
                    // or a Rect B edge, is drawn with the cut-piece fill even when it has full
                    // size.
                    bool isBoundary = !(topLeft && topRight && bottomLeft && bottomRight);
                    // The rectangle is scaled to pixels and kept at least 1 pixel on each side, so
                    // thin trimmed slivers stay visible.
                    var rect = new System.Windows.Rect(
                        x * scaleX,
                        y * scaleY,
                        Math.Max(1, pieceWidth * scaleX),
                        Math.Max(1, pieceHeight * scaleY));
                    dc.DrawRectangle(
                        isPartialPiece || isBoundary ? partialPieceBrush : inRoomBrush,
                        pen,
                        rect);
                    drawn++;
                }

                if (limitReached)
                {
                    break;
                }
            }
        }

        // When nothing falls inside the room, the image stays null rather than showing an empty
        // bitmap.
        if (drawn == 0)
        {
            return;
        }

        // At 96 DPI, one drawing unit maps to one pixel, which matches the pixel sizes computed
        // above. Pbgra32 is the pixel format that RenderTargetBitmap renders into.
        var image = new System.Windows.Media.Imaging.RenderTargetBitmap(
            previewWidth,
            previewHeight,
            96,
            96,
            System.Windows.Media.PixelFormats.Pbgra32);
        image.Render(drawing);
        // Frozen after rendering, so the bound image cannot change under the view.
        image.Freeze();
        CoverageFloorPreviewImage = image;
        // The limit message is set after the partial image is assigned, so the user sees both the
        // truncated layout and the reason for it.
        if (limitReached)
        {
            StatusMessage = "Coverage preview is limited for performance. Piece size may be too small for this room — increase material size for a clearer layout.";
        }
    }

    /// <summary>
    /// Returns the box from the origin that contains the whole room. An L fits inside its main
    /// rectangle. A combined room extends to Rect B's far edges, since Rect B's offsets are never
    /// negative. For example, a main room of 12 x 10 ft with Rect B 8 x 6 ft at offset (10, 7)
    /// gives (18, 13). Main sides are floored at 1 foot.
    /// </summary>
    private (double XFeet, double YFeet) GetCoverageBoundsFeet()
    {
        double mainLength = Math.Max(1, CoverageRoomLengthFeet);
        double mainWidth = Math.Max(1, CoverageRoomWidthFeet);
        if (!IsCombinedRoom)
        {
            return (mainLength, mainWidth);
        }

        var second = GetSecondaryRectFeet();
        double maxX = Math.Max(mainLength, second.OffsetX + second.Length);
        double maxY = Math.Max(mainWidth, second.OffsetY + second.Width);
        return (maxX, maxY);
    }

    /// <summary>
    /// Converts the feet bounds to inches for the piece grid.
    /// </summary>
    private (double XInches, double YInches) GetCoverageBoundsInches()
    {
        var feet = GetCoverageBoundsFeet();
        return (feet.XFeet * 12.0, feet.YFeet * 12.0);
    }

    /// <summary>
    /// Rect B comes from the pending drag fields while a drag is pending, and from the stored
    /// properties otherwise. Sides are floored at 0.1 foot and offsets at 0. Area, bounds, hit test
    /// and preview all read Rect B through this method.
    /// </summary>
    private (double Length, double Width, double OffsetX, double OffsetY) GetSecondaryRectFeet()
    {
        double length = _hasPendingCombinedRoomDrag ? _pendingSecondRectLengthFeet : CoverageSecondRectLengthFeet;
        double width = _hasPendingCombinedRoomDrag ? _pendingSecondRectWidthFeet : CoverageSecondRectWidthFeet;
        double offsetX = _hasPendingCombinedRoomDrag ? _pendingSecondRectOffsetXFeet : CoverageSecondRectOffsetXFeet;
        double offsetY = _hasPendingCombinedRoomDrag ? _pendingSecondRectOffsetYFeet : CoverageSecondRectOffsetYFeet;
        return (Math.Max(0.1, length), Math.Max(0.1, width), Math.Max(0.0, offsetX), Math.Max(0.0, offsetY));
    }

    /// <summary>
    /// Main sides are floored at 0 here, while the bounds and preview floor them at 1, so a
    /// zero-size room has zero area but still gets a 1-foot box.
    /// </summary>
    private double CalculateCoverageRoomAreaSqFt()
    {
        double mainLength = Math.Max(0.0, CoverageRoomLengthFeet);
        double mainWidth = Math.Max(0.0, CoverageRoomWidthFeet);
        double mainArea = mainLength * mainWidth;
        if (!IsLShapedRoom && !IsCombinedRoom) return mainArea;

        if (IsLShapedRoom)
        {
            // The notch is held 0.1 foot short of each main side, so the L always keeps a strip.
            // For example, a 15-foot notch in a 12-foot room becomes 11.9 feet. A 12 x 10 ft room
            // with a 4 x 3 ft notch has 120 - 12 = 108 sq ft.
            double notchWidth = Math.Min(Math.Max(0.0, CoverageLNotchWidthFeet), Math.Max(0.0, mainLength - 0.1));
            double notchDepth = Math.Min(Math.Max(0.0, CoverageLNotchDepthFeet), Math.Max(0.0, mainWidth - 0.1));
            return Math.Max(0.0, mainArea - (notchWidth * notchDepth));
        }

        var second = GetSecondaryRectFeet();
        double secondArea = second.Length * second.Width;
        // The overlap is the intersection of Rect B with the main rectangle on each axis, and it
        // is 0 when they do not meet. With main 12 x 10 ft and Rect B 8 x 6 ft at (10, 7): the
        // overlap width is min(12, 18) - 10 = 2 and the height is min(10, 13) - 7 = 3. The area is
        // 120 + 48 - 6 = 162 sq ft.
        double overlapWidth = Math.Max(0.0, Math.Min(mainLength, second.OffsetX + second.Length) - Math.Max(0.0, second.OffsetX));
        double overlapHeight = Math.Max(0.0, Math.Min(mainWidth, second.OffsetY + second.Width) - Math.Max(0.0, second.OffsetY));
        double overlapArea = overlapWidth * overlapHeight;
        return Math.Max(0.0, mainArea + secondArea - overlapArea);
    }

    /// <summary>
    /// Takes a point in inches from the room origin and tests it against the same shape rules as
    /// the area. All box edges are inclusive.
    /// </summary>
    private bool IsPointInsideCoverageRoom(double xInches, double yInches)
    {
        double roomLengthInches = Math.Max(0.0, CoverageRoomLengthFeet) * 12.0;
        double roomWidthInches = Math.Max(0.0, CoverageRoomWidthFeet) * 12.0;
        bool inMainBox = xInches >= 0
            && yInches >= 0
            && xInches <= roomLengthInches
            && yInches <= roomWidthInches;

        if (IsLShapedRoom)
        {
            if (!inMainBox)
                return false;

            // The notch uses the same 0.1-foot clamp as CalculateCoverageRoomAreaSqFt, so the
            // drawn pieces and the computed area describe the same L.
            double notchWidthInches = Math.Min(Math.Max(0.0, CoverageLNotchWidthFeet), Math.Max(0.0, CoverageRoomLengthFeet - 0.1)) * 12.0;
            double notchDepthInches = Math.Min(Math.Max(0.0, CoverageLNotchDepthFeet), Math.Max(0.0, CoverageRoomWidthFeet - 0.1)) * 12.0;
            double notchStartX = roomLengthInches - notchWidthInches;

            // The notch covers x from notchStartX to the right edge and y from 0 to notchDepth,
            // and points on its inner edges count as outside. For a 12 x 10 ft room with a 4 x 3
            // ft notch, notchStartX is 96 inches and the depth is 36 inches, so (100, 20) is
            // outside and (100, 40) is inside.
            return !(xInches >= notchStartX && yInches <= notchDepthInches);
        }

        if (IsCombinedRoom)
        {
            var second = GetSecondaryRectFeet();
            double secondOffsetXInches = second.OffsetX * 12.0;
            double secondOffsetYInches = second.OffsetY * 12.0;
            double secondLengthInches = second.Length * 12.0;
            double secondWidthInches = second.Width * 12.0;

            bool inSecondBox = xInches >= secondOffsetXInches
                && yInches >= secondOffsetYInches
                && xInches <= secondOffsetXInches + secondLengthInches
                && yInches <= secondOffsetYInches + secondWidthInches;

            // A combined room is the plain union of the two boxes, so Rect B may extend beyond the
            // main rectangle.
            return inMainBox || inSecondBox;
        }

        return inMainBox;
    }

    /// <summary>
    /// Both settings files sit in the per-user application directory given by AppDataPaths.
    /// </summary>
    private static string GetUiPreferencesPath() =>
        Path.Combine(AppDataPaths.AppDirectory, UiPrefsFileName);

    private static string GetMaterialCostsPath() =>
        Path.Combine(AppDataPaths.AppDirectory, MaterialCostsFileName);

    /// <summary>
    /// Returns new row objects on every call, so callers can change or insert them without touching
    /// another call's rows. The sheet rows set sheet sizes and no cost per board foot.
    /// </summary>
    private static MaterialOptionRow[] BuildSeedMaterials()
    {
        var solids = new List<MaterialOptionRow>();
        solids.Add(SolidRow("Poplar", "Solid Hardwood", 3.85));
        solids.Add(SolidRow("Alder", "Solid Hardwood", 5.50));
        solids.Add(SolidRow("Birch", "Solid Hardwood", 6.25));
        solids.Add(SolidRow("Soft Maple", "Solid Hardwood", 5.75));
        solids.Add(SolidRow("Hard Maple", "Solid Hardwood", 7.50, 8.75));
        solids.Add(SolidRow("Red Oak", "Solid Hardwood", 5.95));
        solids.Add(SolidRow("White Oak", "Solid Hardwood", 8.25));
        solids.Add(SolidRow("Ash", "Solid Hardwood", 6.40));
        solids.Add(SolidRow("Beech", "Solid Hardwood", 6.20));
        solids.Add(SolidRow("Cherry", "Solid Hardwood", 8.95, 10.25));
        solids.Add(SolidRow("Walnut", "Solid Hardwood", 11.50, 13.50));
        solids.Add(SolidRow("Hickory", "Solid Hardwood", 7.85));
        solids.Add(SolidRow("Mahogany", "Solid Hardwood", 9.50));
        solids.Add(SolidRow("Basswood", "Solid Hardwood", 4.25));
        solids.Add(SolidRow("Pine (SYP)", "Solid Softwood", 2.95));
        solids.Add(SolidRow("Yellow Pine", "Solid Softwood", 2.75));
        solids.Add(SolidRow("SPF (#2 Pine)", "Solid Softwood", 2.50));
        solids.Add(SolidRow("Douglas Fir", "Solid Softwood", 3.10));
        solids.Add(SolidRow("Hemlock", "Solid Softwood", 3.40));
        solids.Add(SolidRow("Cedar", "Solid Softwood", 4.60));
        solids.Add(SolidRow("Spruce", "Solid Softwood", 2.65));
        // These three solid rows are written out directly with 1-inch thickness and 0.125-inch
        // kerf, instead of going through SolidRow.
        solids.Add(new MaterialOptionRow { DisplayName = "Birch Solid", Category = "Solid Hardwood", CostPerBdFt = 6.25, ThicknessInches = 1, KerfInches = 0.125 });
        solids.Add(new MaterialOptionRow { DisplayName = "Maple Solid", Category = "Solid Hardwood", CostPerBdFt = 7.50, ThicknessInches = 1, KerfInches = 0.125 });
        solids.Add(new MaterialOptionRow { DisplayName = "Walnut Solid", Category = "Solid Hardwood", CostPerBdFt = 11.50, ThicknessInches = 1, KerfInches = 0.125 });

        // Sheet sizes are in inches: 48 x 96 for plywood and hardboard, 60 x 60 for Baltic birch,
        // and 49 x 97 for MDF, particle board and melamine. Every row has a 0.125-inch kerf and a
        // 0.25-inch edge trim.
        var seed = new MaterialOptionRow[]
        {
            new() { DisplayName = "Birch Ply 1/4\"", Category = "Plywood", SheetWidth = 48, SheetHeight = 96, ThicknessInches = 0.25, KerfInches = 0.125, EdgeTrimInches = 0.25 },
            new() { DisplayName = "Birch Ply 1/2\"", Category = "Plywood", SheetWidth = 48, SheetHeight = 96, ThicknessInches = 0.50, KerfInches = 0.125, EdgeTrimInches = 0.25 },
            new() { DisplayName = "Birch Ply 3/4\"", Category = "Plywood", SheetWidth = 48, SheetHeight = 96, ThicknessInches = 0.75, KerfInches = 0.125, EdgeTrimInches = 0.25 },
            new() { DisplayName = "Maple Ply 1/4\"", Category = "Plywood", SheetWidth = 48, SheetHeight = 96, ThicknessInches = 0.25, KerfInches = 0.125, EdgeTrimInches = 0.25 },
            new() { DisplayName = "Maple Ply 1/2\"", Category = "Plywood", SheetWidth = 48, SheetHeight = 96, ThicknessInches = 0.50, KerfInches = 0.125, EdgeTrimInches = 0.25 },
            new() { DisplayName = "Maple Ply 3/4\"", Category = "Plywood", SheetWidth = 48, SheetHeight = 96, ThicknessInches = 0.75, KerfInches = 0.125, EdgeTrimInches = 0.25 },
            new() { DisplayName = "Oak Ply 1/4\"", Category = "Plywood", SheetWidth = 48, SheetHeight = 96, ThicknessInches = 0.25, KerfInches = 0.125, EdgeTrimInches = 0.25 },
            new() { DisplayName = "Oak Ply 1/2\"", Category = "Plywood", SheetWidth = 48, SheetHeight = 96, ThicknessInches = 0.50, KerfInches = 0.125, EdgeTrimInches = 0.25 },
            new() { DisplayName = "Oak Ply 3/4\"", Category = "Plywood", SheetWidth = 48, SheetHeight = 96, ThicknessInches = 0.75, KerfInches = 0.125, EdgeTrimInches = 0.25 },
            new() { DisplayName = "Cherry Ply 1/4\"", Category = "Plywood", SheetWidth = 48, SheetHeight = 96, ThicknessInches = 0.25, KerfInches = 0.125, EdgeTrimInches = 0.25 },
            new() { DisplayName = "Cherry Ply 1/2\"", Category = "Plywood", SheetWidth = 48, SheetHeight = 96, ThicknessInches = 0.50, KerfInches = 0.125, EdgeTrimInches = 0.25 },
            new() { DisplayName = "Cherry Ply 3/4\"", Category = "Plywood", SheetWidth = 48, SheetHeight = 96, ThicknessInches = 0.75, KerfInches = 0.125, EdgeTrimInches = 0.25 },
            new() { DisplayName = "Walnut Ply 1/4\"", Category = "Plywood", SheetWidth = 48, SheetHeight = 96, ThicknessInches = 0.25, KerfInches = 0.125, EdgeTrimInches = 0.25 },
            new() { DisplayName = "Walnut Ply 3/4\"", Category = "Plywood", SheetWidth = 48, SheetHeight = 96, ThicknessInches = 0.75, KerfInches = 0.125, EdgeTrimInches = 0.25 },
            new() { DisplayName = "Plywood 1/4\"", Category = "Plywood", SheetWidth = 48, SheetHeight = 96, ThicknessInches = 0.25, KerfInches = 0.125, EdgeTrimInches = 0.25 },
            new() { DisplayName = "Plywood 1/2\"", Category = "Plywood", SheetWidth = 48, SheetHeight = 96, ThicknessInches = 0.50, KerfInches = 0.125, EdgeTrimInches = 0.25 },
            new() { DisplayName = "Plywood 3/4\"", Category = "Plywood", SheetWidth = 48, SheetHeight = 96, ThicknessInches = 0.75, KerfInches = 0.125, EdgeTrimInches = 0.25 },
            new() { DisplayName = "Baltic Birch 1/8\"", Category = "Plywood", SheetWidth = 60, SheetHeight = 60, ThicknessInches = 0.125, KerfInches = 0.125, EdgeTrimInches = 0.25 },
            new() { DisplayName = "Baltic Birch 1/4\"", Category = "Plywood", SheetWidth = 60, SheetHeight = 60, ThicknessInches = 0.25, KerfInches = 0.125, EdgeTrimInches = 0.25 },
            new() { DisplayName = "Baltic Birch 1/2\"", Category = "Plywood", SheetWidth = 60, SheetHeight = 60, ThicknessInches = 0.50, KerfInches = 0.125, EdgeTrimInches = 0.25 },
            new() { DisplayName = "Baltic Birch 3/4\"", Category = "Plywood", SheetWidth = 60, SheetHeight = 60, ThicknessInches = 0.75, KerfInches = 0.125, EdgeTrimInches = 0.25 },
            new() { DisplayName = "MDF 1/4\"", Category = "Sheet Stock", SheetWidth = 49, SheetHeight = 97, ThicknessInches = 0.25, KerfInches = 0.125, EdgeTrimInches = 0.25 },
            new() { DisplayName = "MDF 1/2\"", Category = "Sheet Stock", SheetWidth = 49, SheetHeight = 97, ThicknessInches = 0.50, KerfInches = 0.125, EdgeTrimInches = 0.25 },
            new() { DisplayName = "MDF 3/4\"", Category = "Sheet Stock", SheetWidth = 49, SheetHeight = 97, ThicknessInches = 0.75, KerfInches = 0.125, EdgeTrimInches = 0.25 },
            new() { DisplayName = "Veneered MDF 1/2\"", Category = "Sheet Stock", SheetWidth = 49, SheetHeight = 97, ThicknessInches = 0.50, KerfInches = 0.125, EdgeTrimInches = 0.25 },
            new() { DisplayName = "Veneered MDF 3/4\"", Category = "Sheet Stock", SheetWidth = 49, SheetHeight = 97, ThicknessInches = 0.75, KerfInches = 0.125, EdgeTrimInches = 0.25 },
            new() { DisplayName = "Particle Board 1/2\"", Category = "Sheet Stock", SheetWidth = 49, SheetHeight = 97, ThicknessInches = 0.50, KerfInches = 0.125, EdgeTrimInches = 0.25 },
            new() { DisplayName = "Particle Board 3/4\"", Category = "Sheet Stock", SheetWidth = 49, SheetHeight = 97, ThicknessInches = 0.75, KerfInches = 0.125, EdgeTrimInches = 0.25 },
            new() { DisplayName = "Melamine 1/2\"", Category = "Sheet Stock", SheetWidth = 49, SheetHeight = 97, ThicknessInches = 0.50, KerfInches = 0.125, EdgeTrimInches = 0.25 },
            new() { DisplayName = "Melamine 3/4\"", Category = "Sheet Stock", SheetWidth = 49, SheetHeight = 97, ThicknessInches = 0.75, KerfInches = 0.125, EdgeTrimInches = 0.25 },
            new() { DisplayName = "White Melamine 5/8\"", Category = "Sheet Stock", SheetWidth = 49, SheetHeight = 97, ThicknessInches = 0.625, KerfInches = 0.125, EdgeTrimInches = 0.25 },
            new() { DisplayName = "White Melamine 3/4\"", Category = "Sheet Stock", SheetWidth = 49, SheetHeight = 97, ThicknessInches = 0.75, KerfInches = 0.125, EdgeTrimInches = 0.25 },
            new() { DisplayName = "Hardboard 1/8\"", Category = "Sheet Stock", SheetWidth = 48, SheetHeight = 96, ThicknessInches = 0.125, KerfInches = 0.125, EdgeTrimInches = 0.25 },
            new() { DisplayName = "Hardboard 1/4\"", Category = "Sheet Stock", SheetWidth = 48, SheetHeight = 96, ThicknessInches = 0.25, KerfInches = 0.125, EdgeTrimInches = 0.25 },
            new() { DisplayName = "Lauan 1/4\"", Category = "Sheet Stock", SheetWidth = 48, SheetHeight = 96, ThicknessInches = 0.25, KerfInches = 0.125, EdgeTrimInches = 0.25 },
            new() { DisplayName = "Birch Sheet", Category = "Sheet Stock", SheetWidth = 48, SheetHeight = 96, ThicknessInches = 0.75, KerfInches = 0.125, EdgeTrimInches = 0.25 },
            new() { DisplayName = "Baltic Birch", Category = "Plywood", SheetWidth = 60, SheetHeight = 60, ThicknessInches = 0.75, KerfInches = 0.125, EdgeTrimInches = 0.25 },
            new() { DisplayName = "MDF Panel", Category = "Sheet Stock", SheetWidth = 49, SheetHeight = 97, ThicknessInches = 0.75, KerfInches = 0.125, EdgeTrimInches = 0.25 }
        };

        // Sheet rows come before solid rows here, but the order in the library is set by
        // InsertMaterialRow's sort, not by this array.
        return seed.Concat(solids).ToArray();
    }

    /// <summary>
    /// Removing the handler before adding it makes the subscription idempotent, so calling this
    /// again does not make one edit save twice.
    /// </summary>
    private void AttachMaterialCostHandlers()
    {
        foreach (var row in MaterialLibrary)
        {
            row.PropertyChanged -= OnMaterialOptionPropertyChanged;
            row.PropertyChanged += OnMaterialOptionPropertyChanged;
        }
    }

    private void OnMaterialOptionPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Only edits to persisted fields react. Each one rewrites the whole cost file and
        // refreshes the solid-cost label from the last run.
        if (e.PropertyName is not ("CostPerBdFt"
                                or "SheetHeight"
                                or "DisplayName"
                                or "ThicknessInches"
                                or "SheetWidth"
                                or "KerfInches"
                                or "EdgeTrimInches"
                                or "Category"))
            return;
        SaveMaterialCosts();
        RefreshSolidMaterialCostLabelFromLastRun();

        // Only name, thickness and category edits move the row, because those feed the library's
        // sort order. Price and size edits leave it in place.
        if (sender is MaterialOptionRow changedRow
            && e.PropertyName is ("DisplayName" or "ThicknessInches" or "Category"))
        {
            PlaceMaterialInSortedTab(changedRow);
        }
    }

    /// <summary>
    /// Overlays the saved cost file onto the library. Rows are matched by name without regard to
    /// case, and an unmatched row is added only when it is marked user-added. If reading or parsing
    /// fails partway, rows already applied stay applied and the rest are skipped.
    /// </summary>
    private void LoadMaterialCosts()
    {
        try
        {
            string path = GetMaterialCostsPath();
            if (!File.Exists(path))
                return;

            var rows = JsonSerializer.Deserialize<List<MaterialCostPreference>>(File.ReadAllText(path));
            if (rows is null || rows.Count == 0)
                return;

            foreach (var row in rows)
            {
                // A blank name or a negative cost makes the entry unusable, so it is ignored.
                // SaveMaterialCosts never writes negative costs either.
                if (string.IsNullOrWhiteSpace(row.MaterialName) || row.CostPerBdFt < 0)
                    continue;

                var match = MaterialLibrary.FirstOrDefault(m =>
                    string.Equals(m.DisplayName, row.MaterialName, StringComparison.OrdinalIgnoreCase));
                if (match is not null)
                {
                    match.CostPerBdFt = row.CostPerBdFt;
                    // A thickness must be positive, and the other sizes must be at least 0. A null
                    // or out-of-range stored value leaves the row's current value, and a blank
                    // category is kept as is.
                    if (row.ThicknessInches.HasValue && row.ThicknessInches.Value > 0)
                        match.ThicknessInches = row.ThicknessInches.Value;
                    if (row.SheetWidth.HasValue && row.SheetWidth.Value >= 0)
                        match.SheetWidth = row.SheetWidth.Value;
                    if (row.SheetHeight.HasValue && row.SheetHeight.Value >= 0)
                        match.SheetHeight = row.SheetHeight.Value;
                    if (row.KerfInches.HasValue && row.KerfInches.Value >= 0)
                        match.KerfInches = row.KerfInches.Value;
                    if (row.EdgeTrimInches.HasValue && row.EdgeTrimInches.Value >= 0)
                        match.EdgeTrimInches = row.EdgeTrimInches.Value;
                    if (!string.IsNullOrWhiteSpace(row.Category))
                        match.Category = row.Category;
                }
                else if (row.IsUserAdded)
                {
                    // A custom row takes 0 for any missing size and an empty category.
                    // InsertMaterialRow places it in sorted order and subscribes it for saving.
                    var custom = new MaterialOptionRow
                    {
                        DisplayName = row.MaterialName,
                        Category = row.Category ?? string.Empty,
                        CostPerBdFt = row.CostPerBdFt,
                        ThicknessInches = row.ThicknessInches ?? 0,
                        SheetWidth = row.SheetWidth ?? 0,
                        SheetHeight = row.SheetHeight ?? 0,
                        KerfInches = row.KerfInches ?? 0,
                        EdgeTrimInches = row.EdgeTrimInches ?? 0,
                        IsUserAdded = true
                    };
                    InsertMaterialRow(custom);
                }
            }
        }
        catch
        {
            // Keep seeded defaults if costs file cannot be read.
        }
    }

    /// <summary>
    /// Adds any seed row whose name is missing from the library, so new built-in materials appear
    /// next to a loaded cost file. Rows that already exist keep their saved values. The one
    /// exception is a thickness of about zero, which takes the seed's value. For example, a
    /// user-added row named like a seed row with no stored thickness gets 0.75.
    /// </summary>
    private void MergeMissingSeedMaterials()
    {
        foreach (var seed in BuildSeedMaterials())
        {
            var match = MaterialLibrary.FirstOrDefault(m =>
                string.Equals(m.DisplayName, seed.DisplayName, StringComparison.OrdinalIgnoreCase));
            // The row is copied into a new object, and IsUserAdded is left at its default, so
            // merged seed rows are not treated as custom rows.
            if (match is null)
                InsertMaterialRow(new MaterialOptionRow
                {
                    DisplayName = seed.DisplayName,
                    Category = seed.Category,
                    CostPerBdFt = seed.CostPerBdFt,
                    ThicknessInches = seed.ThicknessInches,
                    SheetWidth = seed.SheetWidth,
                    SheetHeight = seed.SheetHeight,
                    KerfInches = seed.KerfInches,
                    EdgeTrimInches = seed.EdgeTrimInches
                });
            else if (match.ThicknessInches <= 1e-6 && seed.ThicknessInches > 1e-6)
                match.ThicknessInches = seed.ThicknessInches;
        }
    }

    /// <summary>
    /// Saves every row with a non-negative cost, built-in rows included, so edits to seeded
    /// materials survive a restart. IsUserAdded is stored so LoadMaterialCosts can rebuild rows
    /// that no seed matches.
    /// </summary>
    private void SaveMaterialCosts()
    {
        try
        {
            string path = GetMaterialCostsPath();
            string? dir = Path.GetDirectoryName(path);
            if (!string.IsNullOrWhiteSpace(dir) && !Directory.Exists(dir))
                Directory.CreateDirectory(dir);

            var rows = MaterialLibrary
                .Where(m => m.CostPerBdFt >= 0)
                .Select(m => new MaterialCostPreference
                {
                    MaterialName = m.DisplayName,
                    CostPerBdFt = m.CostPerBdFt,
                    Category = m.Category,
                    ThicknessInches = m.ThicknessInches,
                    SheetWidth = m.SheetWidth,
                    SheetHeight = m.SheetHeight,
                    KerfInches = m.KerfInches,
                    EdgeTrimInches = m.EdgeTrimInches,
                    IsUserAdded = m.IsUserAdded
                })
                .ToList();
            // The whole file is replaced on each save.
            File.WriteAllText(path, JsonSerializer.Serialize(rows, new JsonSerializerOptions { WriteIndented = true }));
        }
        catch
        {
            // Ignore cost persistence failures.
        }
    }

    /// <summary>
    /// Writes every remembered setting to the per-user preferences file. Nothing is written while
    /// the file is being loaded, and any failure is ignored, as for the material costs.
    /// </summary>
    private void SaveUiPreferences()
    {
        // Saves are skipped while LoadUiPreferences applies values, so a save cannot capture a
        // half-applied mix of saved and initial settings.
        if (_isLoadingUiPreferences)
            return;

        try
        {
            string path = GetUiPreferencesPath();
            string? dir = Path.GetDirectoryName(path);
            if (!string.IsNullOrWhiteSpace(dir) && !Directory.Exists(dir))
                Directory.CreateDirectory(dir);

            // Enums are stored as ints, and the quick start is stored as its dismissed state. Only
            // user-added router bits are written, as id, name and diameter, because the built-in
            // catalog is rebuilt elsewhere. Rect B is written from the stored fields, so a pending
            // drag's values are not saved.
            var prefs = new UiPreferences
            {
                AssumeVisibleGrainForTesting = AssumeVisibleGrainForTesting,
                PartGrainDirectionLabel = PartGrainDirectionLabel,
                MaterialHasGrain = MaterialHasGrain,
                MatchGrainDirection = MatchGrainDirection,
                UsePreferredSolidStockWidths = UsePreferredSolidStockWidths,
                UseFineImperialFractions = UseFineImperialFractions,
                SolidNominalThicknessInches = SolidNominalThicknessInches,
                CoverageRoomShapeIndex = CoverageRoomShapeIndex,
                CoverageRoomLengthFeet = CoverageRoomLengthFeet,
                CoverageRoomWidthFeet = CoverageRoomWidthFeet,
                CoveragePieceLengthInches = CoveragePieceLengthInches,
                CoveragePieceWidthInches = CoveragePieceWidthInches,
                CoverageWastePercent = CoverageWastePercent,
                CoverageLNotchWidthFeet = CoverageLNotchWidthFeet,
                CoverageLNotchDepthFeet = CoverageLNotchDepthFeet,
                CoverageSecondRectLengthFeet = CoverageSecondRectLengthFeet,
                CoverageSecondRectWidthFeet = CoverageSecondRectWidthFeet,
                CoverageSecondRectOffsetXFeet = CoverageSecondRectOffsetXFeet,
                CoverageSecondRectOffsetYFeet = CoverageSecondRectOffsetYFeet,
                ShowGrainOverlayInLayout = ShowGrainOverlayInLayout,
                ShowDatumCoordinateCallouts = ShowDatumCoordinateCallouts,
                SheetCutWorkflow = (int)SheetCutWorkflow,
                Kerf = Kerf,
                EdgeTrim = EdgeTrim,
                InputLengthThenWidthForSheetParts = InputLengthThenWidthForSheetParts,
                PartGroupColumnHeader = PartGroupColumnHeader,
                LabelPrintIncludePartName = LabelPrintIncludePartName,
                LabelPrintIncludeCutSize = LabelPrintIncludeCutSize,
                LabelPrintIncludeMaterial = LabelPrintIncludeMaterial,
                LabelPrintIncludeGroupTag = LabelPrintIncludeGroupTag,
                LabelPrintIncludeSheetNumber = LabelPrintIncludeSheetNumber,
                SolidBoardLength = SolidBoardLength,
                SolidKerfWidth = SolidKerfWidth,
                SolidExtraWidth = SolidExtraWidth,
                SolidExtraLength = SolidExtraLength,
                SolidBoardStartTrim = SolidBoardStartTrim,
                SolidBoardEndTrim = SolidBoardEndTrim,
                SelectedRouterBitId = SelectedRouterBitId,
                RouterBitClearanceInches = RouterBitClearanceInches,
                UserRouterBits = RouterBits
                    .Where(b => b.IsUserAdded)
                    .Select(b => new RouterBitPreference { Id = b.Id, Name = b.Name, DiameterInches = b.DiameterInches })
                    .ToList(),
                SolidCrosscutGap = SolidCrosscutGap,
                SolidEdgeTrim = SolidEdgeTrim,
                SolidAdditionalStockWidthsCsv = SolidAdditionalStockWidthsCsv,
                SlidingSawKerfInches = _slidingSawKerfInches,
                SlidingSawEdgeTrimInches = _slidingSawEdgeTrimInches,
                SlidingSawNotes = _slidingSawNotes,
                SlidingSawPhotoPath = _slidingSawPhotoPath,
                PartsGridColumnKeys = _partsGridColumnKeys,
                PartsGridColumnWidths = _partsGridColumnWidths,
                SheetGrainEdgeIndex = SheetGrainEdgeIndex,
                UseMetricDisplay = UseMetricDisplay,
                DimensionDisplayMode = (int)DimensionDisplayMode,
                QuickStartDismissed = !ShowQuickStart,
                MixedSpeciesSolidRunMode = (int)_mixedSpeciesSolidRunMode,
                CoverageUnitCost = CoverageUnitCost,
                CoverageDirectionIndex = CoverageDirectionIndex
            };
            // The whole file is replaced on each save.
            File.WriteAllText(path, JsonSerializer.Serialize(prefs, new JsonSerializerOptions { WriteIndented = true }));
        }
        catch
        {
            // Ignore preference persistence failures.
        }
    }

    /// <summary>
    /// Applies the saved preferences over the initial values. A missing or unreadable file keeps
    /// the initial values; stored indices are clamped to their ranges. The router bit falls back
    /// to the catalog default when the saved one is gone, and the quick start shows until it is
    /// dismissed.
    /// </summary>
    private void LoadUiPreferences()
    {
        // The flag is set before any property is assigned and cleared in the finally block, so an
        // exception cannot leave saving switched off.
        _isLoadingUiPreferences = true;
        try
        {
            UiPreferences? prefs = null;
            // Read and parse failures are contained here, so the router bit and quick-start
            // defaults further down are still applied when prefs stays null.
            try
            {
                string path = GetUiPreferencesPath();
                if (File.Exists(path))
                    prefs = JsonSerializer.Deserialize<UiPreferences>(File.ReadAllText(path));
            }
            catch
            {
                // Keep the initial values if the preferences file cannot be read.
            }

            if (prefs is not null)
            {
                AssumeVisibleGrainForTesting = prefs.AssumeVisibleGrainForTesting;
                if (!string.IsNullOrWhiteSpace(prefs.PartGrainDirectionLabel))
                    PartGrainDirectionLabel = prefs.PartGrainDirectionLabel;
                MaterialHasGrain = prefs.MaterialHasGrain;
                MatchGrainDirection = prefs.MatchGrainDirection;
                UsePreferredSolidStockWidths = prefs.UsePreferredSolidStockWidths;
                SolidNominalThicknessInches = prefs.SolidNominalThicknessInches;
                // The room shape is set before the room sizes, so the clamp below computes the
                // area for the saved shape.
                CoverageRoomShapeIndex = Math.Clamp(prefs.CoverageRoomShapeIndex, 0, 2);
                CoverageRoomLengthFeet = prefs.CoverageRoomLengthFeet;
                CoverageRoomWidthFeet = prefs.CoverageRoomWidthFeet;
                CoveragePieceLengthInches = prefs.CoveragePieceLengthInches;
                CoveragePieceWidthInches = prefs.CoveragePieceWidthInches;
                CoverageWastePercent = prefs.CoverageWastePercent;
                CoverageLNotchWidthFeet = prefs.CoverageLNotchWidthFeet;
                CoverageLNotchDepthFeet = prefs.CoverageLNotchDepthFeet;
                CoverageSecondRectLengthFeet = prefs.CoverageSecondRectLengthFeet;
                CoverageSecondRectWidthFeet = prefs.CoverageSecondRectWidthFeet;
                CoverageSecondRectOffsetXFeet = prefs.CoverageSecondRectOffsetXFeet;
                CoverageSecondRectOffsetYFeet = prefs.CoverageSecondRectOffsetYFeet;
                // Runs only after every room and Rect B field is loaded, so oversized saved plans
                // are cut down using the complete shape.
                ClampCoveragePlannerToSafePreviewLimits();
                ShowGrainOverlayInLayout = prefs.ShowGrainOverlayInLayout;
                ShowDatumCoordinateCallouts = prefs.ShowDatumCoordinateCallouts;
                // A null value, which older files lack, or an int outside the enum leaves the
                // current workflow.
                if (prefs.SheetCutWorkflow is int workflow && Enum.IsDefined(typeof(SheetCutWorkflow), workflow))
                    SheetCutWorkflow = (SheetCutWorkflow)workflow;
                Kerf = prefs.Kerf;
                EdgeTrim = prefs.EdgeTrim;
                InputLengthThenWidthForSheetParts = prefs.InputLengthThenWidthForSheetParts;
                if (!string.IsNullOrWhiteSpace(prefs.PartGroupColumnHeader))
                    PartGroupColumnHeader = prefs.PartGroupColumnHeader;
                // A nullable flag that was never saved keeps its current value.
                LabelPrintIncludePartName = prefs.LabelPrintIncludePartName ?? LabelPrintIncludePartName;
                LabelPrintIncludeCutSize = prefs.LabelPrintIncludeCutSize ?? LabelPrintIncludeCutSize;
                LabelPrintIncludeMaterial = prefs.LabelPrintIncludeMaterial ?? LabelPrintIncludeMaterial;
                LabelPrintIncludeGroupTag = prefs.LabelPrintIncludeGroupTag ?? LabelPrintIncludeGroupTag;
                LabelPrintIncludeSheetNumber = prefs.LabelPrintIncludeSheetNumber ?? LabelPrintIncludeSheetNumber;
                SolidBoardLength = prefs.SolidBoardLength;
                SolidKerfWidth = prefs.SolidKerfWidth;
                SolidExtraWidth = prefs.SolidExtraWidth;
                SolidExtraLength = prefs.SolidExtraLength;
                SolidBoardStartTrim = prefs.SolidBoardStartTrim;
                SolidBoardEndTrim = prefs.SolidBoardEndTrim;
                RouterBitClearanceInches = prefs.RouterBitClearanceInches;
                // A user bit is added only when no bit with that id exists yet, so a catalog bit
                // or an earlier load is not duplicated. A null list counts as empty.
                foreach (var bit in prefs.UserRouterBits ?? new List<RouterBitPreference>())
                {
                    if (RouterBits.All(b => b.Id != bit.Id))
                        RouterBits.Add(new QuareTro.Models.RouterBit { Id = bit.Id, Name = bit.Name, DiameterInches = bit.DiameterInches, IsUserAdded = true });
                }
                SolidCrosscutGap = prefs.SolidCrosscutGap;
                SolidEdgeTrim = prefs.SolidEdgeTrim;
                SolidAdditionalStockWidthsCsv = prefs.SolidAdditionalStockWidthsCsv ?? string.Empty;
                // The sliding-saw values go into backing fields directly, so no change
                // notification fires for them. The photo path is copied even when null.
                _slidingSawKerfInches = prefs.SlidingSawKerfInches ?? _slidingSawKerfInches;
                _slidingSawEdgeTrimInches = prefs.SlidingSawEdgeTrimInches ?? _slidingSawEdgeTrimInches;
                _slidingSawNotes = prefs.SlidingSawNotes ?? _slidingSawNotes;
                _slidingSawPhotoPath = prefs.SlidingSawPhotoPath;
                // An invalid column order or width list is dropped to null rather than applied.
                _partsGridColumnKeys = PartsGridColumnIds.IsValidOrder(prefs.PartsGridColumnKeys) ? prefs.PartsGridColumnKeys : null;
                _partsGridColumnWidths = PartsGridColumnIds.IsValidWidths(prefs.PartsGridColumnWidths) ? prefs.PartsGridColumnWidths : null;
                SheetGrainEdgeIndex = Math.Clamp(prefs.SheetGrainEdgeIndex, 0, 1);
                // Files written before the display mode was stored only say whether metric was on.
                DimensionDisplayMode = prefs.DimensionDisplayMode is int mode && Enum.IsDefined(typeof(DimensionDisplayMode), mode)
                    ? (DimensionDisplayMode)mode
                    : prefs.UseMetricDisplay ? DimensionDisplayMode.Metric : DimensionDisplayMode.ImperialFraction16;
                // Clamped to 0..2 before the cast, so the stored int always maps to one of three
                // values.
                _mixedSpeciesSolidRunMode = (MixedSpeciesSolidRunMode)Math.Clamp(prefs.MixedSpeciesSolidRunMode, 0, 2);
                // A negative saved unit cost becomes 0.
                CoverageUnitCost = Math.Max(0d, prefs.CoverageUnitCost);
                CoverageDirectionIndex = Math.Clamp(prefs.CoverageDirectionIndex, 0, 1);
            }

            // Runs after the user bits are re-added, so a saved selection of a custom bit is still
            // found. Without prefs, or when the id is gone, the catalog default is used.
            SelectedRouterBitId = RouterBits.Any(b => b.Id == prefs?.SelectedRouterBitId)
                ? prefs!.SelectedRouterBitId
                : QuareTro.Services.RouterBitCatalog.DefaultBitId;
            // With no file, or no dismissal saved, the quick start is shown.
            ShowQuickStart = !(prefs?.QuickStartDismissed ?? false);
        }
        finally
        {
            _isLoadingUiPreferences = false;
        }
    }

    /// <summary>
    /// Raises every coverage value derived from the room, piece and drag state, and redraws the
    /// floor preview while the Coverage Planner tab is open.
    /// </summary>
    private void RefreshCoveragePlannerPreview()
    {
        // Raises each listed name so bindings read the new values. The bitmap is rebuilt only
        // while the Coverage Planner tab is active, which keeps rendering work off other tabs.
        foreach (var name in CoveragePlannerDerivedProperties)
            OnPropertyChanged(name);
        if (ActiveTabIndex == TabCoveragePlanner)
            BuildCoverageFloorPreview();
    }

    /// <summary>
    /// For edits to stored coverage values: refreshes the views, then saves. Drag updates call only
    /// RefreshCoveragePlannerPreview, so pending values are never written by them.
    /// </summary>
    private void NotifyCoveragePlannerChanged()
    {
        RefreshCoveragePlannerPreview();
        SaveUiPreferences();
    }

    /// <summary>
    /// A derived coverage property that is missing from this list does not update in the view when
    /// room, piece or drag state changes.
    /// </summary>
    private static readonly string[] CoveragePlannerDerivedProperties =
    {
        nameof(CoverageAreaLabel), nameof(CoveragePiecesLabel), nameof(CoveragePatternLabel), nameof(CoverageCostLabel),
        nameof(CoveragePreviewSummaryLabel), nameof(CoverageNotchWidthLabel), nameof(CoverageNotchDepthLabel),
        nameof(CoverageDirectionLabel), nameof(CoverageRoomShapeLabel), nameof(CoverageRoomPreviewWidth),
        nameof(CoverageRoomPreviewHeight), nameof(CoverageRoomPreviewMainWidth), nameof(CoverageRoomPreviewMainHeight),
        nameof(CoverageRoomPreviewCutoutX), nameof(CoverageRoomPreviewCutoutWidth), nameof(CoverageRoomPreviewCutoutHeight),
        nameof(CoverageRoomPreviewSecondRectX), nameof(CoverageRoomPreviewSecondRectY), nameof(CoverageRoomPreviewSecondRectWidth),
        nameof(CoverageRoomPreviewSecondRectHeight), nameof(CoverageRoomPreviewSecondRectHandleX),
        nameof(CoverageRoomPreviewSecondRectHandleY), nameof(HasPendingCombinedRoomDrag), nameof(IsCombinedRoomDragDirty),
        nameof(IsCombinedRoomDragMode), nameof(DragRectBLengthFeet), nameof(DragRectBWidthFeet), nameof(DragRectBOffsetXFeet),
        nameof(DragRectBOffsetYFeet), nameof(CombinedRoomDragStatus)
    };

    /// <summary>
    /// Preview geometry in pixels. The room's bounding box is scaled so its longer side is
    /// CoveragePreviewMaxWidthPixels; X runs along the room length. Width and Height name the
    /// whole preview.
    /// </summary>
    private readonly record struct CoverageRoomPreviewDimensions(
        double PreviewWidth,
        double PreviewHeight,
        double MainWidth,
        double MainHeight,
        double CutoutX,
        double CutoutWidth,
        double CutoutHeight,
        double SecondRectX,
        double SecondRectY,
        double SecondRectWidth,
        double SecondRectHeight)
    {
        /// <summary>
        /// Short aliases used by BuildCoverageFloorPreview for the whole preview size.
        /// </summary>
        public double Width => PreviewWidth;
        public double Height => PreviewHeight;
    }

    /// <summary>
    /// The L notch is drawn at maximum X and minimum Y with the same limits as the area and the
    /// hit test; Rect B follows a pending drag.
    /// </summary>
    private CoverageRoomPreviewDimensions GetCoverageRoomPreviewDimensions()
    {
        // One scale factor is used for both axes, so the longer side of the bounding box fills the
        // maximum width. For bounds of 18 x 13 ft, the preview is the maximum width by 13/18 of
        // it.
        var (boundsX, boundsY) = GetCoverageBoundsFeet();
        double scale = CoveragePreviewMaxWidthPixels / Math.Max(boundsX, boundsY);
        double mainLength = Math.Max(1, CoverageRoomLengthFeet);
        double mainWidth = Math.Max(1, CoverageRoomWidthFeet);

        double notchWidth = 0, notchDepth = 0;
        if (IsLShapedRoom)
        {
            // The notch uses the same 0.1-foot clamp as the area and the hit test, so the drawn
            // cutout matches them.
            notchWidth = Math.Min(Math.Max(0.0, CoverageLNotchWidthFeet), Math.Max(0.0, CoverageRoomLengthFeet - 0.1));
            notchDepth = Math.Min(Math.Max(0.0, CoverageLNotchDepthFeet), Math.Max(0.0, CoverageRoomWidthFeet - 0.1));
        }

        // When the room is not combined, the default tuple gives zero for every Rect B value.
        var second = IsCombinedRoom ? GetSecondaryRectFeet() : default;
        return new CoverageRoomPreviewDimensions(
            boundsX * scale,
            boundsY * scale,
            mainLength * scale,
            mainWidth * scale,
            (mainLength - notchWidth) * scale,
            notchWidth * scale,
            notchDepth * scale,
            second.OffsetX * scale,
            second.OffsetY * scale,
            second.Length * scale,
            second.Width * scale);
    }

    /// <summary>
    /// A rectangle is counted in courses across the room and pieces along each course, with an
    /// end cut per course when the run is no whole number of pieces. L and combined rooms are
    /// counted by area. Waste is added on top and the total rounded up.
    /// </summary>
    private CoverageEstimate CalculateCoverageEstimate()
    {
        // Any non-positive room or piece size returns the default estimate rather than dividing by
        // zero.
        if (CoverageRoomLengthFeet <= 0 || CoverageRoomWidthFeet <= 0
            || CoveragePieceLengthInches <= 0 || CoveragePieceWidthInches <= 0)
            return default;

        double roomArea = CalculateCoverageRoomAreaSqFt();
        // Square inches to square feet. A 48 x 6 inch piece is 2 sq ft.
        double pieceArea = CoveragePieceLengthInches * CoveragePieceWidthInches / 144.0;
        // A waste of 10 percent gives a factor of 1.1. A negative waste counts as 0.
        double wasteFactor = 1 + Math.Max(0, CoverageWastePercent) / 100.0;
        int courses = 0, piecesPerCourse = 0, endCuts = 0, basePieces;
        bool areaOnly = IsLShapedRoom || IsCombinedRoom;
        if (areaOnly)
        {
            // Subtracting 1e-9 keeps an exact multiple from rounding up after floating-point
            // error. A 108 sq ft L with 2 sq ft pieces needs 54 pieces, not 55.
            basePieces = (int)Math.Ceiling(roomArea / pieceArea - 1e-9);
        }
        else
        {
            // Direction 0 runs the material length along the room length.
            double alongInches = (CoverageDirectionIndex == 0 ? CoverageRoomLengthFeet : CoverageRoomWidthFeet) * 12.0;
            double acrossInches = (CoverageDirectionIndex == 0 ? CoverageRoomWidthFeet : CoverageRoomLengthFeet) * 12.0;
            // For a 12 x 10 ft room with 48 x 6 inch pieces in direction 0, the run along is 144
            // inches and across is 120, giving 20 courses of 3 pieces. The leftover is 0, so there
            // are no end cuts and 60 pieces. In direction 1 there are 24 courses of ceil(2.5) = 3,
            // with a leftover of 24 inches, so 24 end cuts and 72 pieces.
            courses = (int)Math.Ceiling(acrossInches / CoveragePieceWidthInches - 1e-9);
            piecesPerCourse = (int)Math.Ceiling(alongInches / CoveragePieceLengthInches - 1e-9);
            // Adding 1e-9 inside the floor stops an exact multiple from flooring one piece short,
            // which would report a false leftover.
            double leftover = alongInches - Math.Floor(alongInches / CoveragePieceLengthInches + 1e-9) * CoveragePieceLengthInches;
            endCuts = leftover > 0.01 ? courses : 0;
            basePieces = courses * piecesPerCourse;
        }

        // With 10 percent waste, 60 pieces become ceil(66) = 66. The cost is pieces with waste
        // times the unit cost, where a negative cost counts as 0.
        int withWaste = (int)Math.Ceiling(basePieces * wasteFactor - 1e-9);
        return new CoverageEstimate(true, roomArea, pieceArea, courses, piecesPerCourse, basePieces, withWaste, endCuts,
            withWaste * Math.Max(0, CoverageUnitCost), areaOnly);
    }

    /// <summary>
    /// Every room side is kept between 1 foot and CoverageMaxRoomSideFeet.
    /// </summary>
    private static double ClampCoverageRoomSideFeet(double feet) => Math.Clamp(feet, 1d, CoverageMaxRoomSideFeet);

    /// <summary>
    /// Feet per preview pixel on each axis, so the view can turn a mouse move into feet. (0, 0)
    /// when the preview has no size.
    /// </summary>
    public (double FeetPerPixelX, double FeetPerPixelY) GetCoveragePreviewFeetPerPixel()
    {
        // The preview uses one scale on both axes, so both values equal the bounds divided by the
        // preview size. They are in the same units as the drag methods' deltas.
        var dims = GetCoverageRoomPreviewDimensions();
        if (dims.PreviewWidth <= 0 || dims.PreviewHeight <= 0)
            return (0, 0);
        var (boundsX, boundsY) = GetCoverageBoundsFeet();
        return (boundsX / dims.PreviewWidth, boundsY / dims.PreviewHeight);
    }

    public void SetCombinedRoomPointerActive(bool active)
    {
        // The flag feeds IsCombinedRoomDragMode, so that property is raised here rather than
        // through the full coverage refresh.
        _isCombinedRoomPointerActive = active;
        OnPropertyChanged(nameof(IsCombinedRoomDragMode));
    }

    /// <summary>
    /// Starts a preview-only edit of Rect B from the stored fields. A drag already pending keeps
    /// its values, so several drags add up until they are finalized or reset.
    /// </summary>
    public void BeginCombinedRoomDrag()
    {
        if (_hasPendingCombinedRoomDrag)
            return;

        // From here on, GetSecondaryRectFeet reads these copies, so the stored Rect B fields stay
        // unchanged until the drag is finalized or reset.
        _pendingSecondRectLengthFeet = CoverageSecondRectLengthFeet;
        _pendingSecondRectWidthFeet = CoverageSecondRectWidthFeet;
        _pendingSecondRectOffsetXFeet = CoverageSecondRectOffsetXFeet;
        _pendingSecondRectOffsetYFeet = CoverageSecondRectOffsetYFeet;
        _hasPendingCombinedRoomDrag = true;
        // The view refreshes without saving preferences.
        RefreshCoveragePlannerPreview();
    }

    public void UpdateCombinedRoomDragMove(double dxFeet, double dyFeet)
    {
        // The deltas are added to the pending offsets, and each offset is held between 0 and
        // CoverageMaxRoomSideFeet. The geometry uses them only while a drag is pending.
        _pendingSecondRectOffsetXFeet = Math.Clamp(_pendingSecondRectOffsetXFeet + dxFeet, 0.0, CoverageMaxRoomSideFeet);
        _pendingSecondRectOffsetYFeet = Math.Clamp(_pendingSecondRectOffsetYFeet + dyFeet, 0.0, CoverageMaxRoomSideFeet);
        RefreshCoveragePlannerPreview();
    }

    public void UpdateCombinedRoomDragResize(double dxFeet, double dyFeet)
    {
        // Pending sides are held between 0.1 foot and CoverageMaxRoomSideFeet, which matches the
        // floor in GetSecondaryRectFeet.
        _pendingSecondRectLengthFeet = Math.Clamp(_pendingSecondRectLengthFeet + dxFeet, 0.1, CoverageMaxRoomSideFeet);
        _pendingSecondRectWidthFeet = Math.Clamp(_pendingSecondRectWidthFeet + dyFeet, 0.1, CoverageMaxRoomSideFeet);
        RefreshCoveragePlannerPreview();
    }

    /// <summary>
    /// The pointer is released; the values stay pending until FinalizeCombinedRoomDrag.
    /// </summary>
    public void EndCombinedRoomDrag() => SetCombinedRoomPointerActive(false);

    /// <summary>
    /// Library order: sheet stock first, then solid wood, each sorted by base name and thickness.
    /// </summary>
    private static int CompareMaterialRows(MaterialOptionRow a, MaterialOptionRow b)
    {
        // Bool comparison puts false before true, so rows that are not solid wood sort first.
        int c = IsSolidWoodLibraryMaterial(a).CompareTo(IsSolidWoodLibraryMaterial(b));
        return c != 0 ? c : QuareTro.Services.MaterialListSort.Compare(a.DisplayName, a.ThicknessInches, b.DisplayName, b.ThicknessInches);
    }

    /// <summary>
    /// Inserts the row at its sorted place and subscribes it so its edits are saved.
    /// </summary>
    private void InsertMaterialRow(MaterialOptionRow row)
    {
        int index = 0;
        // Walks past every row that sorts at or before the new one, so a row equal to existing
        // rows lands after them. This assumes the library is already sorted.
        while (index < MaterialLibrary.Count && CompareMaterialRows(MaterialLibrary[index], row) <= 0)
            index++;
        MaterialLibrary.Insert(index, row);
        // Removing the handler before adding it keeps the row from being subscribed twice.
        row.PropertyChanged -= OnMaterialOptionPropertyChanged;
        row.PropertyChanged += OnMaterialOptionPropertyChanged;
    }

    /// <summary>
    /// Moves an edited row to its sorted place. Move keeps the same row object, so a grid editing
    /// it keeps its edit.
    /// </summary>
    private void PlaceMaterialInSortedTab(MaterialOptionRow row)
    {
        int from = MaterialLibrary.IndexOf(row);
        // A row that is not in the library is left alone.
        if (from < 0)
            return;
        // Counting only the other rows that sort at or before this one gives its index in the list
        // without it, which is what Move expects. For A, C, D, B with B edited to sort after A:
        // from is 3, to is 1, and the result is A, B, C, D.
        int to = MaterialLibrary.Where((m, i) => i != from && CompareMaterialRows(m, row) <= 0).Count();
        if (to != from)
            MaterialLibrary.Move(from, to);
    }

    /// <summary>
    /// A 4/4 solid-stock row: 1" thick, 0.125" kerf, no sheet size. The 8/4 price of the seed
    /// table is given for the species that list one; the library holds the 4/4 row only.
    /// </summary>
    private static MaterialOptionRow SolidRow(string name, string category, double costPerBdFt, double? cost8 = null) =>
        CreateSolidMaterialOption(name, category, costPerBdFt);
}
