/*
 * Draws a garage wall elevation on a WPF Canvas. It shows the wall, dashed door openings, the
 * sheet placements, an optional gable triangle with rake lines, and dimension labels. When there
 * are too many sheets to draw, it shows a banner instead of the panels. Render clears the canvas,
 * picks a pixels-per-inch scale (fixed or from ComputePreviewScale) and sizes the canvas. It then
 * adds shapes in paint order, so later children sit on top. Layout values arrive in inches
 * measured up from the floor, so each is flipped to canvas y by subtracting it from floorY.
 */
using System.Linq;
using QuareTro.Builder.Core;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Shapes = System.Windows.Shapes;

namespace QuareTro.Builder
{
    public static class GarageElevationRenderer
    {
        /// <summary>
        /// Blank pixels kept above the ridge apex, or above the eave when there is no gable.
        /// </summary>
        private const double TopPadPx = 8;

        /// <summary>
        /// Pixel x of the wall's left edge; the 40-px-wide height labels at x 0 sit in the space to
        /// its left.
        /// </summary>
        public const double WallDrawOriginX = 44;
                /// <summary>
                /// Added to the canvas width so the left label margin fits alongside the scaled
                /// wall.
                /// </summary>
                private const double DimLeft = 44;

        /// <summary>
        /// Extra canvas height below the floor for the width label, which is placed at floorY + 8.
        /// </summary>
        private const double DimBottom = 36;

        /// <summary>
        /// Fits the wall width to maxWidth, and also fits the height when maxHeight is over 80. For
        /// example, a 360 in wall at 560 px gives 1.556 px/in. A 300 px height over 186 in gives
        /// 1.613, so the smaller 1.556 wins. Math.Max(1, …) keeps zero or negative lengths from
        /// dividing by zero.
        /// </summary>
        public static double ComputePreviewScale(double wallLengthInches, double totalHeightInches, double maxWidth, double maxHeight)
        {
            var scale = maxWidth / Math.Max(1, wallLengthInches);
            // A maxHeight of 80 or less, including Render's default of 0, leaves the height
            // unconstrained.
            if (maxHeight > 80)
            {
                var byHeight = maxHeight / Math.Max(1, totalHeightInches);
                scale = Math.Min(scale, byHeight);
            }

            return scale;
        }

        public static void Render(
            Canvas canvas,
            WallLayoutResult wall,
            GableLayoutResult? gable,
            RoofPitch? pitch,
            double maxWidth = 560,
            double maxHeight = 0,
            double? pixelsPerInch = null)
        {
            // Clearing first makes every call a full redraw; an invalid wall leaves an empty 0×0
            // canvas.
            canvas.Children.Clear();
            if (!wall.IsValid)
            {
                canvas.Width = 0;
                canvas.Height = 0;
                return;
            }

            // Only a valid gable contributes rise; otherwise peakRise is 0 and the total height is
            // the eave height alone.
            var peakRise = gable?.IsValid == true ? gable.RidgeHeightInches : 0;
            // Rake lines need a positive pitch rise as well as more than 0.01 in of gable rise.
            var hasPeakLines = pitch is { RisePerFootRun: > 0 } && peakRise > 0.01;
            var totalHeightInches = wall.WallHeightInches + peakRise;
            // An explicit pixelsPerInch overrides fitting, so several diagrams can share one
            // scale.
            var scale = pixelsPerInch is { } fixedScale
                ? fixedScale
                : ComputePreviewScale(wall.WallLengthInches, totalHeightInches, maxWidth, maxHeight);
            var wallW = wall.WallLengthInches * scale;
            var eaveH = wall.WallHeightInches * scale;
            var peakH = peakRise * scale;
            var originX = WallDrawOriginX;
            // The eave sits below the pad plus the scaled gable, which puts the apex exactly at
            // TopPadPx. For example, scale 1.5 with 90 in of rise gives eaveY 143, and a 96 in
            // wall then gives floorY 287.
            var eaveY = TopPadPx + peakH;
            var floorY = eaveY + eaveH;

            // Draw area and dimension band below the floor (labels are outside the draw area).
            canvas.Width = wallW + DimLeft + 8;
            canvas.Height = floorY + DimBottom;

            var wallRect = new Shapes.Rectangle
            {
                Width = wallW,
                Height = eaveH,
                Stroke = new SolidColorBrush(Color.FromRgb(60, 60, 60)),
                StrokeThickness = 2,
                Fill = Brushes.White
            };
            Canvas.SetLeft(wallRect, originX);
            Canvas.SetTop(wallRect, eaveY);
            canvas.Children.Add(wallRect);

            // Each opening's TopInches is its top edge above the floor and LeftInches its offset
            // from the wall's left. Sizes are clamped to at least 1 px so tiny openings stay
            // visible.
            foreach (var opening in wall.Openings)
            {
                var openRect = new Shapes.Rectangle
                {
                    Width = Math.Max(1, opening.WidthInches * scale),
                    Height = Math.Max(1, opening.HeightInches * scale),
                    Fill = new SolidColorBrush(Color.FromRgb(232, 232, 232)),
                    Stroke = new SolidColorBrush(Color.FromRgb(120, 120, 120)),
                    StrokeThickness = 1,
                    StrokeDashArray = new DoubleCollection { 4, 2 }
                };
                Canvas.SetLeft(openRect, originX + opening.LeftInches * scale);
                Canvas.SetTop(openRect, floorY - opening.TopInches * scale);
                canvas.Children.Add(openRect);
            }

            // The sheet limit applies to wall and gable sheets combined, so exceeding it hides
            // panels on both.
            var tooMany = DiagramRenderHelper.ExceedsDrawLimit(
                wall.BaseSheetCount + (gable?.BaseSheetCount ?? 0));
            if (!tooMany)
            {
                // Panels are added after the openings, so where they overlap, the panels paint
                // over the dashed outlines.
                DrawPlacements(canvas, wall.Placements, floorY, scale, originX, false);
            }

            // The triangle's base spans the full wall at the eave, with its apex centred at
            // TopPadPx.
            if (gable is { IsValid: true } && peakRise > 0.01)
            {
                var peak = new Shapes.Polygon
                {
                    Points = new PointCollection
                    {
                        new(originX, eaveY),
                        new(originX + wallW / 2, TopPadPx),
                        new(originX + wallW, eaveY)
                    },
                    Fill = new SolidColorBrush(Color.FromArgb(36, 95, 129, 186)),
                    Stroke = new SolidColorBrush(Color.FromRgb(46, 58, 79)),
                    StrokeThickness = 1.5
                };
                canvas.Children.Add(peak);
                // Gable panels use the same floor-based y formula as wall panels, so their YInches
                // are read as inches above the floor.
                if (!tooMany)
                    DrawPlacements(canvas, gable.Placements, floorY, scale, originX, true);

                // These lines redraw the triangle's sloped sides thicker and darker, on top of any
                // gable panels.
                if (hasPeakLines)
                {
                    var peakBrush = new SolidColorBrush(Color.FromRgb(30, 60, 120));
                    canvas.Children.Add(new Shapes.Line
                    {
                        X1 = originX,
                        Y1 = eaveY,
                        X2 = originX + wallW / 2,
                        Y2 = TopPadPx,
                        Stroke = peakBrush,
                        StrokeThickness = 2
                    });
                    canvas.Children.Add(new Shapes.Line
                    {
                        X1 = originX + wallW,
                        Y1 = eaveY,
                        X2 = originX + wallW / 2,
                        Y2 = TopPadPx,
                        Stroke = peakBrush,
                        StrokeThickness = 2
                    });
                }
            }

            // Labels take feet; a zero peakRise gives ridgeFt 0, which suppresses the gable label.
            AddDimensionLabels(canvas, originX, wallW, eaveY, floorY, TopPadPx,
                wall.WallLengthInches / 12.0,
                wall.WallHeightInches / 12.0,
                peakRise / 12.0);

            // The banner is centred on the wall horizontally and halfway between eave and floor
            // vertically.
            if (tooMany)
            {
                var sheetCount = wall.BaseSheetCount + (gable?.BaseSheetCount ?? 0);
                var bannerX = originX + wallW / 2;
                var bannerY = (eaveY + floorY) / 2;
                DiagramRenderHelper.AddSimplifiedBanner(canvas, sheetCount, bannerX, bannerY);
            }
        }

        /// <summary>
        /// Places three labels at fixed pixel offsets. The width label sits below the floor,
        /// shifted 48 px left of centre. The eave label is right-aligned in a 40 px box at x 0,
        /// centred on the wall. The gable label sits midway between peakY and eaveY. The "0.#"
        /// format shows 30 as "30" and 8.5 as "8.5".
        /// </summary>
        private static void AddDimensionLabels(
            Canvas canvas,
            double originX,
            double wallW,
            double eaveY,
            double floorY,
            double peakY,
            double lengthFt,
            double eaveHeightFt,
            double ridgeFt)
        {
            var labelBrush = new SolidColorBrush(Color.FromRgb(30, 30, 30));

            var bottomLabel = new TextBlock
            {
                Text = $"{lengthFt:0.#}′ WIDE",
                FontSize = 12,
                FontWeight = FontWeights.SemiBold,
                Foreground = labelBrush
            };
            Canvas.SetLeft(bottomLabel, originX + wallW / 2 - 48);
            Canvas.SetTop(bottomLabel, floorY + 8);
            canvas.Children.Add(bottomLabel);

            var eaveLabel = new TextBlock
            {
                Text = $"{eaveHeightFt:0.#}′ HIGH\n(to eave)",
                FontSize = 11,
                FontWeight = FontWeights.SemiBold,
                Foreground = labelBrush,
                TextAlignment = TextAlignment.Right,
                Width = 40
            };
            Canvas.SetLeft(eaveLabel, 0);
            Canvas.SetTop(eaveLabel, (eaveY + floorY) / 2 - 16);
            canvas.Children.Add(eaveLabel);

            // Same 0.01 threshold used in Render, so no gable label appears for a flat or missing
            // gable.
            if (ridgeFt > 0.01)
            {
                var gableLabel = new TextBlock
                {
                    Text = $"+{ridgeFt:0.#}′\ngable",
                    FontSize = 10,
                    Foreground = Brushes.DimGray,
                    TextAlignment = TextAlignment.Center,
                    Width = 40
                };
                Canvas.SetLeft(gableLabel, 0);
                Canvas.SetTop(gableLabel, (peakY + eaveY) / 2 - 12);
                canvas.Children.Add(gableLabel);
            }
        }

        /// <summary>
        /// Full wall sheets are blue, full gable sheets green, and cut pieces tan on either.
        /// Placement Y is the bottom edge above the floor, so the top is floorY − (Y + H)·scale.
        /// For example, Y 48, H 48, scale 1.5 and floorY 287 give a top of 143.
        /// </summary>
        private static void DrawPlacements(
            Canvas canvas,
            IReadOnlyList<PanelPlacement> placements,
            double floorY,
            double scale,
            double originX,
            bool isGable)
        {
            var baseBrush = new SolidColorBrush(
                isGable ? Color.FromRgb(120, 160, 120) : Color.FromRgb(95, 129, 186));
            var cutBrush = new SolidColorBrush(Color.FromRgb(206, 157, 84));
            var stroke = new SolidColorBrush(Color.FromRgb(46, 58, 79));

            foreach (var placement in placements)
            {
                var rect = new Shapes.Rectangle
                {
                    Width = Math.Max(1, placement.WidthInches * scale),
                    Height = Math.Max(1, placement.HeightInches * scale),
                    Fill = placement.IsCut ? cutBrush : baseBrush,
                    Stroke = stroke,
                    StrokeThickness = 0.75
                };
                Canvas.SetLeft(rect, originX + placement.XInches * scale);
                Canvas.SetTop(rect, floorY - (placement.YInches + placement.HeightInches) * scale);
                canvas.Children.Add(rect);
            }
        }
    }
}
