namespace QuareTro.Wpf;

/// <summary>
/// One part row passed from the host application into the workspace grid.
/// </summary>
public sealed class HostProjectPartRow
{
    public double Width { get; init; }
    public double Height { get; init; }
    public string Name { get; init; } = string.Empty;
    public string PartGroupTag { get; init; } = string.Empty;
    /// <summary>
    /// Defaults to one piece when the host does not set a quantity.
    /// </summary>
    public int Quantity { get; init; } = 1;
    public string Material { get; init; } = string.Empty;
}
