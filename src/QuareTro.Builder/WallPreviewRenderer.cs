/*
 * Draws a wall elevation onto a canvas, scaled from inches to fit a width and, when given, a
 * height. It draws the wall outline, then dashed openings, then one rectangle per panel placement,
 * shaded differently when IsCut is set. Layout y values count up from the floor, so every top
 * position is flipped against the wall height. When the helper says there are too many placements,
 * a banner replaces the panels but the openings are still shown.
 */
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using QuareTro.Builder.Core;

namespace QuareTro.Builder;

public static class WallPreviewRenderer
{
    public const double DefaultMaxWidth = 480;

    public static void Render(
        Canvas canvas,
        WallLayoutResult result,
        double maxWidth = DefaultMaxWidth,
        double maxHeight = 0)
    {
        // The canvas is always cleared, so an invalid result leaves it empty.
        canvas.Children.Clear();
        if (!result.IsValid)
            return;

        // Max(1, …) avoids dividing by zero for a zero-length wall.
        var scale = maxWidth / Math.Max(1, result.WallLengthInches);
        // A height limit of 80 or less is ignored. Example: a 240 by 96 inch wall with width 480
        // and height 150 scales by min(2, 1.5625), drawing 375 by 150.
        if (maxHeight > 80)
        {
            var heightScale = maxHeight / Math.Max(1, result.WallHeightInches);
            scale = Math.Min(scale, heightScale);
        }
        var drawW = result.WallLengthInches * scale;
        var drawH = result.WallHeightInches * scale;
        // The extra 4 units leave room for the 2-unit outline stroke.
        canvas.Width = drawW + 4;
        canvas.Height = drawH + 4;

        var wallRect = new Rectangle
        {
            Width = drawW,
            Height = drawH,
            Stroke = new SolidColorBrush(Color.FromRgb(60, 60, 60)),
            StrokeThickness = 2,
            Fill = Brushes.White,
        };
        Canvas.SetLeft(wallRect, 0);
        Canvas.SetTop(wallRect, 0);
        canvas.Children.Add(wallRect);

        foreach (var opening in result.Openings)
        {
            var openingRect = new Rectangle
            {
                Width = Math.Max(1, opening.WidthInches * scale),
                Height = Math.Max(1, opening.HeightInches * scale),
                Fill = new SolidColorBrush(Color.FromRgb(232, 232, 232)),
                Stroke = new SolidColorBrush(Color.FromRgb(120, 120, 120)),
                StrokeThickness = 1,
                StrokeDashArray = new DoubleCollection { 4, 2 },
            };
            Canvas.SetLeft(openingRect, opening.LeftInches * scale);
            // TopInches is the opening's top edge measured from the floor, so its distance from
            // the top of the wall is WallHeight minus TopInches.
            Canvas.SetTop(openingRect, (result.WallHeightInches - opening.TopInches) * scale);
            canvas.Children.Add(openingRect);
        }

        if (DiagramRenderHelper.ExceedsDrawLimit(result))
        {
            DiagramRenderHelper.AddSimplifiedBanner(canvas, result.BaseSheetCount, drawW / 2, drawH / 2);
            return;
        }

        var fullBrush = new SolidColorBrush(Color.FromRgb(95, 129, 186));
        var cutBrush = new SolidColorBrush(Color.FromRgb(206, 157, 84));
        var stroke = new SolidColorBrush(Color.FromRgb(46, 58, 79));

        foreach (var panel in result.Placements)
        {
            var rect = new Rectangle
            {
                Width = Math.Max(1, panel.WidthInches * scale),
                Height = Math.Max(1, panel.HeightInches * scale),
                Fill = panel.IsCut ? cutBrush : fullBrush,
                Stroke = stroke,
                StrokeThickness = 0.75,
            };
            Canvas.SetLeft(rect, panel.XInches * scale);
            // A panel's top edge sits at Y plus its height above the floor, which is flipped to
            // canvas coordinates the same way.
            Canvas.SetTop(rect, (result.WallHeightInches - panel.YInches - panel.HeightInches) * scale);
            canvas.Children.Add(rect);
        }
    }
}
