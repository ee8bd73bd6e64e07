/*
 * Draws a deck preview by first rendering the board layout and its labels, then overlaying rails,
 * inward offset lines, spindle ticks and posts. The overlay uses the same inches-to-pixels scale
 * as the boards. When there are too many spindles to draw one by one, a centered text banner takes
 * their place.
 */
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using QuareTro.Builder.Core;

namespace QuareTro.Builder;

public static class DeckPreviewRenderer
{
    public static void Render(
        Canvas canvas,
        WallLayoutResult boards,
        double lengthFeet,
        double widthFeet,
        double maxWidth,
        double maxHeight,
        DeckRailingResult? railing)
    {
        FloorPreviewRenderer.Render(canvas, boards, lengthFeet, widthFeet, maxWidth, maxHeight);

        // Boards are still drawn without a railing; the overlay needs both results valid because
        // its coordinates are in the boards' inch space.
        if (railing is null || !railing.IsValid || !boards.IsValid)
            return;

        if (DiagramRenderHelper.ExceedsDrawLimit(railing.SpindleCount))
        {
            // The banner uses the width-only scale, so it is centered on a width-fitted drawing;
            // e.g. 480 px over 240 in gives 2 px/in.
            double scale = maxWidth / Math.Max(1, boards.WallLengthInches);
            double width = boards.WallLengthInches * scale;
            double height = boards.WallHeightInches * scale;
            DiagramRenderHelper.AddSimplifiedBanner(canvas, railing.SpindleCount, width / 2, height / 2);
            return;
        }

        // Same fit rule as FloorPreviewRenderer, so rails land on the boards: fit the width, then
        // shrink to the height when more than 80 px is given; e.g. 480 px over 240 in and 200 px
        // over 144 in gives min(2, 1.39).
        double scaleRail = maxWidth / Math.Max(1, boards.WallLengthInches);
        if (maxHeight > 80)
            scaleRail = Math.Min(scaleRail, maxHeight / Math.Max(1, boards.WallHeightInches));

        var railFill = new SolidColorBrush(Color.FromRgb(90, 95, 100));
        var railCenter = Brushes.White;
        var spindleFill = new SolidColorBrush(Color.FromRgb(110, 115, 120));
        var postFill = Brushes.White;
        var postStroke = new SolidColorBrush(Color.FromRgb(70, 75, 80));

        foreach (var segment in railing.Segments)
        {
            double x1 = segment.X1Inches * scaleRail;
            double y1 = segment.Y1Inches * scaleRail;
            double x2 = segment.X2Inches * scaleRail;
            double y2 = segment.Y2Inches * scaleRail;

            // The 6 px dark line under the 4 px white one leaves a 1 px dark edge on each side.
            canvas.Children.Add(new Line { X1 = x1, Y1 = y1, X2 = x2, Y2 = y2, Stroke = railFill, StrokeThickness = 6 });
            canvas.Children.Add(new Line { X1 = x1, Y1 = y1, X2 = x2, Y2 = y2, Stroke = railCenter, StrokeThickness = 4 });

            double midX = (segment.X1Inches + segment.X2Inches) / 2;
            double midY = (segment.Y1Inches + segment.Y2Inches) / 2;
            double towardX = boards.WallLengthInches / 2 - midX;
            double towardY = boards.WallHeightInches / 2 - midY;
            double towardLen = Math.Sqrt(towardX * towardX + towardY * towardY);
            if (towardLen > 0.01)
            {
                towardX /= towardLen;
                towardY /= towardLen;
            }
            else
            {
                // A midpoint at the center has no direction, so the offset falls back to straight
                // down.
                towardX = 0;
                towardY = 1;
            }

            canvas.Children.Add(new Line
            {
                X1 = x1 + towardX * 5,
                Y1 = y1 + towardY * 5,
                X2 = x2 + towardX * 5,
                Y2 = y2 + towardY * 5,
                Stroke = railFill,
                StrokeThickness = 1.5
            });
        }

        foreach (var mark in railing.SpindleTicks)
        {
            double x = mark.XInches * scaleRail;
            double y = mark.YInches * scaleRail;
            canvas.Children.Add(new Line
            {
                X1 = x,
                Y1 = y,
                X2 = x + mark.NormalX * 10,
                Y2 = y + mark.NormalY * 10,
                Stroke = spindleFill,
                StrokeThickness = 1.5
            });
        }

        foreach (var post in railing.Posts)
        {
            var rect = new Rectangle { Width = 14, Height = 14, Fill = postFill, Stroke = postStroke, StrokeThickness = 1.5 };
            // Subtracting half of the 14 px size centers each square on its post.
            Canvas.SetLeft(rect, post.XInches * scaleRail - 7);
            Canvas.SetTop(rect, post.YInches * scaleRail - 7);
            canvas.Children.Add(rect);
        }
    }
}
