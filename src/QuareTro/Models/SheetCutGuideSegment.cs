namespace QuareTro.Models
{
    /// <summary>
    /// A rip or crosscut guide line on a sheet, in sheet inches, from point 1 to point 2.
    /// </summary>
    public readonly record struct SheetCutGuideSegment(double X1, double Y1, double X2, double Y2);
}
