/*
 * Draws a shed preview on a WPF canvas: a top-down footprint plan above an elevation of one wall,
 * either the gable end or the long side under a mono-slope roof. Render clears the canvas and
 * converts feet to inches. It fits the plan's longer side to 420 px and derives a possibly smaller
 * elevation scale. It centres both drawings in one shared column and sizes the canvas.
 * DrawElevation computes the eave, peak and floor lines and hands them to the gable or mono
 * drawer. Those drawers share MakeText, DrawPlacements and AddElevationDims. Panel and opening
 * positions are in inches measured up from the floor line, so each Y is floorY minus inches times
 * scale.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using QuareTro.Builder.Core;

namespace QuareTro.Builder;

/// <summary>
/// Two stacked drawings in one canvas:
/// 1) Plan view (footprint, top-down) with dimensions
/// 2) Elevation of the tall wall — gable outline or shed-roof section
/// </summary>
public static class ShedPreviewRenderer
{
    private const double PlanMaxWidth = 420;
    private const double ElevationMaxWidth = 420;
    private const double ElevationMaxHeight = 220;
    private const double SectionGap = 28;
    private const double ElevationDimLeft = 44;
    private const double ElevationTopPad = 8;
    private const double ElevationDimBottom = 32;
    /// <summary>Extra top inset before drawing starts so the plan title is not clipped.</summary>
    private const double ContentTop = 20;

    public static void Render(
        Canvas canvas,
        double lengthFeet,
        double widthFeet,
        double wallHeightFeet,
        RoofPitch pitch,
        ShedRoofStyle roofStyle,
        WallLayoutResult? gableEndWall,
        GableLayoutResult? gableTriangle,
        ShedWallMaterial wallMaterial,
        IReadOnlyList<WallOpening>? gableEndOpenings,
        ShedSheathingResult? result)
    {
        // Every call rebuilds the canvas from scratch, so repeated renders do not stack shapes.
        canvas.Children.Clear();

        double totalLen = lengthFeet * 12;
        double totalWid = widthFeet * 12;

        // One scale maps inches to pixels so the longer footprint side is exactly PlanMaxWidth;
        // e.g. 12 ft by 8 ft gives 144 by 96 in, scale 420/144 ≈ 2.917, plan 420 by 280 px.
        double scale = PlanMaxWidth / Math.Max(totalLen, totalWid);
        double planW = totalLen * scale;
        double planH = totalWid * scale;

        // A gable elevation shows the width wall, which carries the gable triangle, while a
        // mono-slope elevation shows the length wall along which the roof rises.
        double elevWallIn = roofStyle == ShedRoofStyle.Gable
            ? totalWid
            : totalLen;
        double wallHIn = wallHeightFeet * 12;
        // For a mono-slope, rise per foot times run in feet gives the high-end rise; e.g. 2 in/ft
        // over 144 in gives 24 in.
        double ridgeIn = roofStyle == ShedRoofStyle.Gable
            ? pitch.RidgeHeightInches(totalWid)
            : pitch.RisePerFootRun / 12.0 * totalLen;
        double envelopeTop = wallHIn + ridgeIn;

        double elevScale = scale;
        // The elevation starts at the plan scale and may only shrink. Math.Max(1.0, …) avoids
        // dividing by zero when height and rise are both zero. Example: 96 in wall plus 24 in rise
        // is 120 in, so scale becomes min(2.917, 220/120 ≈ 1.833).
        elevScale = Math.Min(elevScale, ElevationMaxHeight / Math.Max(1.0, envelopeTop));
        // The width cap is checked after the height cap, and Math.Min keeps it from enlarging the
        // scale again; at 1.833 a 144 in wall is 264 px, under 420, so nothing changes.
        if (elevScale * elevWallIn > ElevationMaxWidth)
        {
            elevScale = Math.Min(elevScale, ElevationMaxWidth / Math.Max(1.0, elevWallIn));
        }

        double elevW = elevWallIn * elevScale;
        double elevAreaW = Math.Max(planW, elevW);
        // Both drawings are centred in a column as wide as the wider of the two, after the 44 px
        // left dimension margin; with widths 420 and 264 the elevation starts at 44 + 78 = 122.
        double elevOriginX = ElevationDimLeft + (elevAreaW - elevW) / 2;
        double planLeft = ElevationDimLeft + (elevAreaW - planW) / 2;

        // The extra 52 px on the right holds the plan's width label, placed 6 px past the plan and
        // 44 px wide; a full 420 px plan needs 44+420+6+44 = 514 px of the 516.
        canvas.Width = ElevationDimLeft + elevAreaW + 52;

        // The 56 px below the plan covers the length label at +6 and the sheet-count hint at +26,
        // and SectionGap leaves room for the elevation title drawn 18 px above sectionTop.
        double elevDy = ContentTop + planH + 56 + SectionGap;

        double elevH = DrawElevation(
            canvas,
            elevDy,
            widthFeet,
            lengthFeet,
            wallHeightFeet,
            pitch,
            roofStyle,
            gableEndWall,
            gableTriangle,
            wallMaterial,
            gableEndOpenings,
            elevScale,
            elevOriginX,
            elevW,
            ridgeIn,
            wallHIn);

        // Canvas height follows the section height DrawElevation returns, plus an 8 px bottom
        // margin.
        canvas.Height = elevDy + elevH + 8;

        // The plan goes into Children after the elevation; it needs only values already computed,
        // not the elevation's height.
        DrawPlan(canvas, lengthFeet, widthFeet, planW, planH, result, ContentTop, planLeft);
    }

    private static void DrawPlan(
        Canvas canvas,
        double lengthFeet,
        double widthFeet,
        double planW,
        double planH,
        ShedSheathingResult? result,
        double top,
        double planLeft)
    {
        // The title sits 16 px above the rectangle, inside the ContentTop inset.
        canvas.Children.Add(MakeText("Plan (footprint)", 11, FontWeights.SemiBold,
            Color.FromRgb(0x50, 0x50, 0x50), planLeft, top - 16));

        Rectangle planRect = new()
        {
            Width = planW,
            Height = planH,
            Stroke = new SolidColorBrush(Color.FromRgb(0x3C, 0x3C, 0x3C)),
            StrokeThickness = 2,
            Fill = new SolidColorBrush(Color.FromRgb(0xF8, 0xF8, 0xF0)),
        };
        Canvas.SetLeft(planRect, planLeft);
        Canvas.SetTop(planRect, top);
        canvas.Children.Add(planRect);

        TextBlock lenLabel = new()
        {
            Text = $"{lengthFeet:0.#}′ length",
            FontSize = 12,
            FontWeight = FontWeights.SemiBold,
            Foreground = new SolidColorBrush(Color.FromRgb(0x1A, 0x4D, 0x7A)),
            Width = planW,
            TextAlignment = TextAlignment.Center,
        };
        Canvas.SetLeft(lenLabel, planLeft);
        Canvas.SetTop(lenLabel, top + planH + 6);
        canvas.Children.Add(lenLabel);

        // The width label reuses ElevationDimLeft as its width so it fits the right margin
        // reserved in Render.
        TextBlock widLabel = new()
        {
            Text = $"{widthFeet:0.#}′\nwidth",
            FontSize = 11,
            FontWeight = FontWeights.SemiBold,
            Foreground = new SolidColorBrush(Color.FromRgb(0x1A, 0x4D, 0x7A)),
            TextAlignment = TextAlignment.Center,
            Width = ElevationDimLeft,
        };
        Canvas.SetLeft(widLabel, planLeft + planW + 6);
        Canvas.SetTop(widLabel, top + planH / 2 - 16);
        canvas.Children.Add(widLabel);

        // Without a valid result the plan shows only the outline and dimensions, with no
        // sheet-count hint.
        if (result is null || !result.IsValid)
        {
            return;
        }

        TextBlock wallHint = new()
        {
            Text = "Sheet counts include walls, roof" +
                (result.Breakdown.GableTriangleBase > 0 ? ", gable" : "") +
                (result.Breakdown.FloorBase > 0 ? ", floor" : ""),
            FontSize = 10,
            Foreground = Brushes.Gray,
            TextWrapping = TextWrapping.Wrap,
            Width = planW,
        };
        Canvas.SetLeft(wallHint, planLeft);
        Canvas.SetTop(wallHint, top + planH + 26);
        canvas.Children.Add(wallHint);
    }

    private static double DrawElevation(
        Canvas canvas,
        double sectionTop,
        double widthFeet,
        double lengthFeet,
        double wallHeightFeet,
        RoofPitch pitch,
        ShedRoofStyle roofStyle,
        WallLayoutResult? gableEndWall,
        GableLayoutResult? gableTriangle,
        ShedWallMaterial wallMaterial,
        IReadOnlyList<WallOpening>? gableEndOpenings,
        double scale,
        double originX,
        double wallW,
        double ridgeIn,
        double wallHeightIn)
    {
        double wallHPx = wallHeightIn * scale;
        double ridgePx = ridgeIn * scale;
        // Both styles put the eave ridgePx below the top: a gable's peak, or a mono-slope's high
        // end, which is drawn at eaveY − ridgePx with its rise label 18 px above it.
        double peakY = sectionTop + ElevationTopPad + (roofStyle == ShedRoofStyle.Gable ? 0 : 18);
        // Y grows downward, so the eave is ridgePx below the peak and the floor is wallHPx below
        // the eave.
        double eaveY = peakY + ridgePx;
        double floorY = eaveY + wallHPx;
        // The section height includes ElevationDimBottom below the floor for the "WIDE" label
        // drawn at floorY + 8.
        double sectionHeight = floorY + ElevationDimBottom - sectionTop;

        string title = roofStyle == ShedRoofStyle.Gable
            ? "Gable-end elevation (width wall)"
            : "Side elevation (length wall — shed roof)";

        canvas.Children.Add(MakeText(title, 11, FontWeights.SemiBold,
            Color.FromRgb(0x50, 0x50, 0x50), originX, sectionTop - 18));

        if (roofStyle == ShedRoofStyle.Gable)
        {
            // The rise is passed in feet (ridgeIn / 12) for the dimension text.
            DrawGableElevation(
                canvas,
                gableEndWall,
                gableTriangle,
                gableEndOpenings,
                wallMaterial,
                pitch,
                originX,
                wallW,
                wallHPx,
                ridgePx,
                peakY,
                eaveY,
                floorY,
                scale,
                widthFeet,
                wallHeightFeet,
                ridgeIn / 12.0);
        }
        else
        {
            DrawMonoElevation(
                canvas,
                originX,
                wallW,
                wallHPx,
                ridgePx,
                eaveY,
                floorY,
                lengthFeet,
                wallHeightFeet,
                ridgeIn / 12.0,
                pitch,
                wallMaterial);
        }

        return sectionHeight;
    }

    private static void DrawGableElevation(
        Canvas canvas,
        WallLayoutResult? wall,
        GableLayoutResult? gable,
        IReadOnlyList<WallOpening>? schematicOpenings,
        ShedWallMaterial wallMaterial,
        RoofPitch pitch,
        double originX,
        double wallW,
        double wallHPx,
        double ridgePx,
        double peakY,
        double eaveY,
        double floorY,
        double scale,
        double widthFeet,
        double wallHeightFeet,
        double ridgeFt)
    {
        Rectangle wallRect = new()
        {
            Width = wallW,
            Height = wallHPx,
            Stroke = new SolidColorBrush(Color.FromRgb(0x3C, 0x3C, 0x3C)),
            StrokeThickness = 2,
            Fill = Brushes.White,
        };
        Canvas.SetLeft(wallRect, originX);
        Canvas.SetTop(wallRect, eaveY);
        canvas.Children.Add(wallRect);

        // Laid-out openings are drawn when the wall layout is valid; otherwise the caller's
        // schematic openings still show where doors and windows go.
        IReadOnlyList<WallOpening>? openings = wall is not null && wall.IsValid
            ? wall.Openings
            : schematicOpenings;

        if (openings is not null)
        {
            foreach (WallOpening opening in openings)
            {
                Rectangle o = new()
                {
                    Width = Math.Max(1, opening.WidthInches * scale),
                    Height = Math.Max(1, opening.HeightInches * scale),
                    Fill = new SolidColorBrush(Color.FromRgb(0xE8, 0xE8, 0xE8)),
                    Stroke = new SolidColorBrush(Color.FromRgb(0x78, 0x78, 0x78)),
                    StrokeThickness = 1,
                    StrokeDashArray = new DoubleCollection { 4, 2 },
                };
                Canvas.SetLeft(o, originX + opening.LeftInches * scale);
                // TopInches is the height of the opening's top edge above the floor, so it is
                // subtracted from floorY to get the rectangle's top.
                Canvas.SetTop(o, floorY - opening.TopInches * scale);
                canvas.Children.Add(o);
            }
        }

        // Wall and gable sheets are summed, counting a missing layout as zero. Above the draw
        // limit, individual panels are skipped in favour of a banner.
        int totalSheets = (wall?.BaseSheetCount ?? 0) + (gable?.BaseSheetCount ?? 0);
        bool clamp = DiagramRenderHelper.ExceedsDrawLimit(totalSheets);

        if (wall is not null && wall.IsValid && !clamp)
        {
            DrawPlacements(canvas, wall.Placements, floorY, scale, originX, false);
        }
        else if (!ShedSurfaceMaterials.EstimatesWallPanels(wallMaterial))
        {
            canvas.Children.Add(MakeText("Solid wood siding — not estimated", 10, FontWeights.Normal,
                Color.FromRgb(0x78, 0x5A, 0x3C), originX, eaveY + 8, wallW, TextAlignment.Center));
        }

        // With a near-zero rise the triangle, gable panels and pitch lines are all skipped,
        // leaving a flat-topped wall.
        if (ridgePx > 0.01)
        {
            Polygon triOutline = new()
            {
                Points =
                [
                    new Point(originX, eaveY),
                    new Point(originX + wallW / 2, peakY),
                    new Point(originX + wallW, eaveY),
                ],
                Fill = new SolidColorBrush(Color.FromArgb(0x24, 0x5F, 0x81, 0xBA)),
                Stroke = new SolidColorBrush(Color.FromRgb(0x2E, 0x3A, 0x4F)),
                StrokeThickness = 1.5,
            };
            canvas.Children.Add(triOutline);

            if (gable is not null && gable.IsValid && ShedSurfaceMaterials.EstimatesWallPanels(wallMaterial) && !clamp)
            {
                // Gable panels use the same floor-relative coordinates as the wall; the true flag
                // switches them to the green fill.
                DrawPlacements(canvas, gable.Placements, floorY, scale, originX, true);
            }

            // The two sloped edges are redrawn heavier to mark the roof pitch; a zero pitch leaves
            // only the triangle outline.
            if (pitch.RisePerFootRun > 0)
            {
                SolidColorBrush pitchBrush = new(Color.FromRgb(0x1E, 0x3C, 0x78));
                canvas.Children.Add(new Line
                {
                    X1 = originX,
                    Y1 = eaveY,
                    X2 = originX + wallW / 2,
                    Y2 = peakY,
                    Stroke = pitchBrush,
                    StrokeThickness = 2,
                });
                canvas.Children.Add(new Line
                {
                    X1 = originX + wallW,
                    Y1 = eaveY,
                    X2 = originX + wallW / 2,
                    Y2 = peakY,
                    Stroke = pitchBrush,
                    StrokeThickness = 2,
                });
            }
        }

        AddElevationDims(
            canvas,
            originX,
            wallW,
            eaveY,
            floorY,
            peakY,
            widthFeet,
            wallHeightFeet,
            ridgeFt,
            ridgeFt > 0.01);

        if (clamp)
        {
            // The banner is centred on the wall rectangle, midway between eave and floor.
            DiagramRenderHelper.AddSimplifiedBanner(
                canvas, totalSheets, originX + wallW / 2.0, (eaveY + floorY) / 2.0);
        }
    }

    private static void DrawMonoElevation(
        Canvas canvas,
        double originX,
        double wallW,
        double wallHPx,
        double ridgePx,
        double eaveY,
        double floorY,
        double lengthFeet,
        double wallHeightFeet,
        double riseFt,
        RoofPitch pitch,
        ShedWallMaterial wallMaterial)
    {
        // The high end is on the left, ridgePx above the right-hand eave, and the polygon slopes
        // between them.
        double highEndY = eaveY - ridgePx;
        Polygon side = new()
        {
            Points =
            [
                new Point(originX, floorY),
                new Point(originX, highEndY),
                new Point(originX + wallW, eaveY),
                new Point(originX + wallW, floorY),
            ],
            Fill = Brushes.White,
            Stroke = new SolidColorBrush(Color.FromRgb(0x3C, 0x3C, 0x3C)),
            StrokeThickness = 2,
        };
        canvas.Children.Add(side);

        if (!ShedSurfaceMaterials.EstimatesWallPanels(wallMaterial))
        {
            canvas.Children.Add(MakeText("Solid wood siding — not estimated", 10, FontWeights.Normal,
                Color.FromRgb(0x78, 0x5A, 0x3C), originX, eaveY + 8, wallW, TextAlignment.Center));
        }

        // The roof line is drawn only when the rise is more than half a pixel at this scale.
        if (pitch.RisePerFootRun > 0 && ridgePx > 0.5)
        {
            canvas.Children.Add(new Line
            {
                X1 = originX,
                Y1 = highEndY,
                X2 = originX + wallW,
                Y2 = eaveY,
                Stroke = new SolidColorBrush(Color.FromRgb(0x1E, 0x3C, 0x78)),
                StrokeThickness = 2,
            });
        }

        // This elevation is the length wall, so its horizontal dimension is the length; the -48
        // offset roughly centres the fixed-size text.
        canvas.Children.Add(MakeText($"{lengthFeet:0.#}′ WIDE", 12, FontWeights.SemiBold,
            Color.FromRgb(0x1E, 0x1E, 0x1E), originX + wallW / 2 - 48, floorY + 8));

        // X 0 with width 40 right-aligns the label inside the 44 px left margin.
        canvas.Children.Add(MakeText($"{wallHeightFeet:0.#}′ HIGH\n(low eave)", 11, FontWeights.SemiBold,
            Color.FromRgb(0x1E, 0x1E, 0x1E), 0, (eaveY + floorY) / 2 - 16, 40, TextAlignment.Right));

        // The rise label sits 18 px above the high end, the space DrawElevation adds above
        // mono-slope drawings.
        if (riseFt > 0.01)
        {
            canvas.Children.Add(MakeText(
                $"+{riseFt:0.#}′ rise · {pitch.Label}",
                10,
                FontWeights.Normal,
                Color.FromRgb(0x64, 0x64, 0x64),
                originX + wallW / 2 - 40,
                highEndY - 18));
        }
    }

    private static void AddElevationDims(
        Canvas canvas,
        double originX,
        double wallW,
        double eaveY,
        double floorY,
        double peakY,
        double widthFeet,
        double eaveHeightFt,
        double ridgeFt,
        bool showRidge)
    {
        // The horizontal dimension sits 8 px below the floor line, in the ElevationDimBottom band.
        canvas.Children.Add(MakeText(
            $"{widthFeet:0.#}′ WIDE",
            12,
            FontWeights.SemiBold,
            Color.FromRgb(0x1E, 0x1E, 0x1E),
            originX + wallW / 2 - 48,
            floorY + 8));

        canvas.Children.Add(MakeText(
            $"{eaveHeightFt:0.#}′ HIGH\n(to eave)",
            11,
            FontWeights.SemiBold,
            Color.FromRgb(0x1E, 0x1E, 0x1E),
            0,
            (eaveY + floorY) / 2 - 16,
            40,
            TextAlignment.Right));

        if (showRidge)
        {
            // The ridge label is vertically centred between peak and eave in the left margin.
            canvas.Children.Add(MakeText(
                $"+{ridgeFt:0.#}′\ngable",
                10,
                FontWeights.Normal,
                Colors.DimGray,
                0,
                (peakY + eaveY) / 2 - 12,
                40,
                TextAlignment.Center));
        }
    }

    private static TextBlock MakeText(
        string text,
        double fontSize,
        FontWeight weight,
        Color color,
        double left,
        double top,
        double width = 0,
        TextAlignment alignment = TextAlignment.Left)
    {
        TextBlock tb = new()
        {
            Text = text,
            FontSize = fontSize,
            FontWeight = weight,
            Foreground = new SolidColorBrush(color),
            TextAlignment = alignment,
        };

        // A width is set only when positive, so labels otherwise size to their text and alignment
        // has no visible effect.
        if (width > 0)
        {
            tb.Width = width;
        }

        // The block is positioned but not added; callers add it to the canvas.
        Canvas.SetLeft(tb, left);
        Canvas.SetTop(tb, top);
        return tb;
    }

    private static void DrawPlacements(
        Canvas canvas,
        IReadOnlyList<PanelPlacement> placements,
        double floorY,
        double scale,
        double originX,
        bool isGable)
    {
        // Gable panels are green and wall panels blue; cut pieces are amber in both, and these
        // brushes are shared by every rectangle in the call.
        SolidColorBrush fill = new(isGable
            ? Color.FromRgb(0x78, 0xA0, 0x78)
            : Color.FromRgb(0x5F, 0x81, 0xBA));
        SolidColorBrush cut = new(Color.FromRgb(0xCE, 0x9D, 0x54));
        SolidColorBrush stroke = new(Color.FromRgb(0x2E, 0x3A, 0x4F));

        foreach (PanelPlacement p in placements)
        {
            Rectangle rect = new()
            {
                Width = Math.Max(1, p.WidthInches * scale),
                Height = Math.Max(1, p.HeightInches * scale),
                Fill = p.IsCut ? cut : fill,
                Stroke = stroke,
                StrokeThickness = 0.75,
            };

            Canvas.SetLeft(rect, originX + p.XInches * scale);
            // YInches is the panel's bottom above the floor, so its top is floorY - (Y + H) ×
            // scale; e.g. Y 0, H 96 at scale 1.5 puts the top 144 px above the floor.
            Canvas.SetTop(rect, floorY - (p.YInches + p.HeightInches) * scale);
            canvas.Children.Add(rect);
        }
    }
}
