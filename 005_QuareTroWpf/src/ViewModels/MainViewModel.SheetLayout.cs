using CommunityToolkit.Mvvm.ComponentModel;

namespace QuareTro.Wpf.ViewModels;

public partial class MainViewModel
{
    private sealed partial class QuareTroJsonImportPart
    {
        public double WidthMm { get; set; }

        public double LengthMm { get; set; }

        public string Note { get; set; }
    }

    /// <summary>
    /// Being a record struct, two boxes with equal coordinates, number and label compare equal.
    /// CutSizeLabel defaults to an empty string, so boxes without a label can omit it.
    /// </summary>
    private readonly record struct AsciiBoxRect(double X, double Y, double Width, double Height, int Number, string CutSizeLabel = "");

    public partial class SheetLayoutViewModel : ObservableObject
    {
        /// <summary>
        /// The toolkit generates a public SheetNumber property from this field, and likewise for
        /// each field below, raising PropertyChanged only when the value changes. Assign through
        /// the generated property, since writing the field directly notifies no bindings.
        /// </summary>
        [ObservableProperty]
        private int sheetNumber;

        [ObservableProperty]
        private double width;

        [ObservableProperty]
        private double height;

        [ObservableProperty]
        private double sheetRenderWidth;

        [ObservableProperty]
        private double sheetRenderHeight;

        [ObservableProperty]
        private double sheetOriginX;

        [ObservableProperty]
        private double sheetOriginY;

        [ObservableProperty]
        private double sheetRightX;

        [ObservableProperty]
        private double sheetBottomY;

        [ObservableProperty]
        private double datumX;

        [ObservableProperty]
        private double datumY;

        [ObservableProperty]
        private double trimLeft;

        [ObservableProperty]
        private double trimRight;

        [ObservableProperty]
        private double trimTop;

        [ObservableProperty]
        private double trimBottom;

        [ObservableProperty]
        private double trimStripRightCanvasLeft;

        [ObservableProperty]
        private double trimStripBottomCanvasTop;

        [ObservableProperty]
        private double usableAreaX;

        [ObservableProperty]
        private double usableAreaY;

        [ObservableProperty]
        private double usableAreaWidth;

        [ObservableProperty]
        private double usableAreaHeight;

        [ObservableProperty]
        private double sourceWidth;

        [ObservableProperty]
        private double sourceHeight;

        [ObservableProperty]
        private bool hasClearRipGuide;

        [ObservableProperty]
        private bool hasCutGuideSegments;

        [ObservableProperty]
        private bool isTightlyNested;

        [ObservableProperty]
        private bool hasClearCrosscutGuide;

        [ObservableProperty]
        private double clearCrosscutGuideY;
    }
}
