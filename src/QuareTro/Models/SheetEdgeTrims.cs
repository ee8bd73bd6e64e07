namespace QuareTro.Models
{
    /// <summary>
    /// Per-side sheet trims in inches. Left and Right come off the width (X); Top and Bottom come
    /// off the height (Y, 0 at the top edge). The default value has no trim on any side.
    /// </summary>
    public readonly record struct SheetEdgeTrims(double Left, double Right, double Top, double Bottom)
    {
        public static SheetEdgeTrims Uniform(double trim) => new SheetEdgeTrims(trim, trim, trim, trim);

        public double UsableWidth(double sheetWidth) => sheetWidth - Left - Right;

        public double UsableHeight(double sheetHeight) => sheetHeight - Top - Bottom;

        /// <summary>
        /// The trims of the same sheet mirrored across its diagonal (X and Y swapped), as used when
        /// a layout is packed on the transposed sheet and mirrored back.
        /// </summary>
        public SheetEdgeTrims ForSwappedSheetDimensions() => new SheetEdgeTrims(Top, Bottom, Left, Right);
    }
}
