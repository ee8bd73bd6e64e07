namespace QuareTro.Wpf.ViewModels;

/// <summary>
/// Keys of the six user columns of the parts grid, as saved with the column order and widths.
/// </summary>
public static class PartsGridColumnIds
{
    public static readonly string[] DefaultOrder = { "Name", "GroupTag", "Dim1", "Dim2", "Qty", "Material" };

    /// <summary>
    /// Saved widths outside this pixel range are treated as a damaged file.
    /// </summary>
    private const double MinWidth = 10;
    private const double MaxWidth = 4000;

    /// <summary>
    /// True when the order names every key exactly once, so each column gets one display index.
    /// </summary>
    public static bool IsValidOrder(IReadOnlyList<string>? order) =>
        order is not null
        && order.Count == DefaultOrder.Length
        && order.Distinct(StringComparer.Ordinal).Count() == DefaultOrder.Length
        && order.All(k => DefaultOrder.Contains(k, StringComparer.Ordinal));

    public static bool IsValidWidths(IReadOnlyDictionary<string, double>? widths) =>
        widths is not null
        && widths.All(kvp => DefaultOrder.Contains(kvp.Key, StringComparer.Ordinal)
                             && double.IsFinite(kvp.Value)
                             && kvp.Value >= MinWidth
                             && kvp.Value <= MaxWidth);
}
