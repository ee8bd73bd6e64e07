/*
 * Shared helpers for diagram previews: a placement-count check against the input limit, and a
 * centered notice that replaces a drawing too dense to render.
 */
using System.Windows.Controls;
using System.Windows.Media;
using QuareTro.Builder.Core;

namespace QuareTro.Builder;

internal static class DiagramRenderHelper
{
    public static bool ExceedsDrawLimit(int moduleCount) =>
        moduleCount > BuilderInputLimits.MaxDiagramPlacements;

    public static bool ExceedsDrawLimit(WallLayoutResult result) =>
        ExceedsDrawLimit(result.BaseSheetCount);

    public static void AddSimplifiedBanner(
        Canvas canvas,
        int placementCount,
        double centerX,
        double centerY)
    {
        var banner = new TextBlock
        {
            Text = BuilderInputLimits.DiagramSimplifiedMessage(placementCount),
            TextWrapping = System.Windows.TextWrapping.Wrap,
            Width = Math.Min(420, Math.Max(200, canvas.Width - 16)),
            TextAlignment = System.Windows.TextAlignment.Center,
            FontSize = 11,
            Foreground = new SolidColorBrush(Color.FromRgb(80, 80, 80)),
            Background = new SolidColorBrush(Color.FromArgb(220, 255, 255, 240)),
            Padding = new System.Windows.Thickness(8)
        };
        // Measuring at the fixed width with unbounded height gives the wrapped height, so
        // DesiredSize can center the banner on the given point.
        banner.Measure(new System.Windows.Size(banner.Width, double.PositiveInfinity));
        Canvas.SetLeft(banner, centerX - banner.DesiredSize.Width / 2);
        Canvas.SetTop(banner, centerY - banner.DesiredSize.Height / 2);
        canvas.Children.Add(banner);
    }
}
