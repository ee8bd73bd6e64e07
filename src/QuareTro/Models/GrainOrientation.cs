namespace QuareTro.Models
{
    /// <summary>
    /// Grain direction a part must follow when it is placed.
    /// </summary>
    public enum GrainOrientation
    {
        Any,
        Horizontal, // Force 'L'
        Vertical,   // Force 'W'
        LongestEdge,
        ShortestEdge
    }
}
