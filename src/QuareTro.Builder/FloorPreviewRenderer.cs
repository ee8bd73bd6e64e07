/*
 * Draws a floor plan preview by rendering the module layout through the wall renderer. It then
 * adds a length label below and a width label to the right, enlarging the canvas so both fit.
 */
using System.Windows.Controls;
using System.Windows.Media;
using QuareTro.Builder.Core;

namespace QuareTro.Builder;

public static class FloorPreviewRenderer
{
    public static void Render(Canvas canvas, WallLayoutResult result, double lengthFeet, double widthFeet, double maxWidth = WallPreviewRenderer.DefaultMaxWidth, double maxHeight = 0)
    {
        WallPreviewRenderer.Render(canvas, result, maxWidth, maxHeight);
        if (!result.IsValid)
            return;

        // Repeats the wall renderer's fit so the labels line up with the drawing. The default
        // maxHeight of 0, or any value up to 80, means width-only scaling.
        double scale = maxWidth / Math.Max(1, result.WallLengthInches);
        if (maxHeight > 80)
            scale = Math.Min(scale, maxHeight / Math.Max(1, result.WallHeightInches));

        double width = result.WallLengthInches * scale;
        double height = result.WallHeightInches * scale;

        var labelLength = new TextBlock
        {
            Text = $"{lengthFeet:0.#}′ length →",
            FontSize = 12,
            FontWeight = System.Windows.FontWeights.SemiBold,
            Foreground = new SolidColorBrush(Color.FromRgb(26, 77, 122)),
            Width = width,
            TextAlignment = System.Windows.TextAlignment.Center
        };
        Canvas.SetLeft(labelLength, 0);
        Canvas.SetTop(labelLength, height + 6);
        canvas.Children.Add(labelLength);

        var labelWidth = new TextBlock
        {
            Text = $"{widthFeet:0.#}′\nwidth",
            FontSize = 11,
            FontWeight = System.Windows.FontWeights.SemiBold,
            Foreground = new SolidColorBrush(Color.FromRgb(26, 77, 122)),
            TextAlignment = System.Windows.TextAlignment.Center,
            Width = 44
        };
        // The 44 px width label sits 8 px right of the drawing and roughly centered vertically.
        Canvas.SetLeft(labelWidth, width + 8);
        Canvas.SetTop(labelWidth, height / 2 - 16);
        canvas.Children.Add(labelWidth);

        // The canvas only ever grows: 56 covers the 8 px gap, the 44 px label and a 4 px margin,
        // and 28 leaves room for the length label 6 px below.
        if (canvas.Width < width + 56)
            canvas.Width = width + 56;
        if (canvas.Height < height + 28)
            canvas.Height = height + 28;
    }
}
