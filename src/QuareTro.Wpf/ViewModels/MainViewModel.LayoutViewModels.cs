/*
 * Nested MainViewModel classes that hold layout data for binding: a sheet with guide positions,
 * cut segments and placed parts, and a solid board with its sizes and render origin. They hold no
 * logic of their own. Each private field marked ObservableProperty becomes a generated public
 * property that raises PropertyChanged when set, which is why every class is partial.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.ObjectModel;
using System.Windows.Media;

namespace QuareTro.Wpf.ViewModels;

public partial class MainViewModel : ObservableObject
{
    public partial class SheetLayoutViewModel : ObservableObject
    {
        /// <summary>
        /// The collection properties are get-only and created once, so a binding always keeps the
        /// same instance. Refreshing a layout has to change their contents, which raises
        /// CollectionChanged, rather than assign a new collection.
        /// </summary>
        public ObservableCollection<double> ClearRipGuideXs { get; } = [];

        public ObservableCollection<double> ClearCrosscutGuideYs { get; } = [];

        public ObservableCollection<CutGuideSegmentViewModel> CutGuideSegments { get; } = [];

        public ObservableCollection<PartLayoutViewModel> Parts { get; } = [];

        /// <summary>
        /// This generates the Label property. The empty-string defaults here and below keep bound
        /// text non-null before any value is set.
        /// </summary>
        [ObservableProperty]
        private string _label = string.Empty;

        [ObservableProperty]
        private string _materialSpecies = string.Empty;

        [ObservableProperty]
        private string _detailLine = string.Empty;
    }

    public partial class CutGuideSegmentViewModel : ObservableObject
    {
        /// <summary>
        /// The four fields are the end points of one segment, from (X1, Y1) to (X2, Y2). Nothing
        /// here orders or checks them.
        /// </summary>
        [ObservableProperty]
        private double _x1;

        [ObservableProperty]
        private double _y1;

        [ObservableProperty]
        private double _x2;

        [ObservableProperty]
        private double _y2;
    }

    public partial class PartLayoutViewModel : ObservableObject
    {
        /// <summary>
        /// The Print values sit beside the X, Y, Width and Height set below as separate properties.
        /// Setting one set does not update the other.
        /// </summary>
        [ObservableProperty]
        private int _printIndex;

        [ObservableProperty]
        private double _printX;

        [ObservableProperty]
        private double _printY;

        [ObservableProperty]
        private double _printWidth;

        [ObservableProperty]
        private double _printHeight;

        [ObservableProperty]
        private string _id = string.Empty;

        [ObservableProperty]
        private double _x;

        [ObservableProperty]
        private double _y;

        [ObservableProperty]
        private double _width;

        [ObservableProperty]
        private double _height;

        /// <summary>
        /// The initializer runs once per instance, so each part starts with its own brush object in
        /// the same default color.
        /// </summary>
        [ObservableProperty]
        private SolidColorBrush _fill = new(Color.FromRgb(135, 160, 205));

        [ObservableProperty]
        private double _sourceWidthInches;

        [ObservableProperty]
        private double _sourceHeightInches;

        [ObservableProperty]
        private string _displaySizeLabel = string.Empty;

        [ObservableProperty]
        private string _datumCoordinateLabel = string.Empty;

        /// <summary>
        /// These are two independent flags. GrainAlongX is stored whatever HasVisibleGrain holds.
        /// </summary>
        [ObservableProperty]
        private bool _hasVisibleGrain;

        [ObservableProperty]
        private bool _grainAlongX;
    }

    public partial class SolidBoardLayoutViewModel : ObservableObject
    {
        /// <summary>
        /// Width and Height sit beside the source sizes in inches, the print canvas size and the
        /// render size. None of these is derived from another in this class, so each must be set on
        /// its own.
        /// </summary>
        [ObservableProperty]
        private double _width;

        [ObservableProperty]
        private double _height;

        [ObservableProperty]
        private double _sourceBoardWidthInches;

        [ObservableProperty]
        private double _sourceBoardLengthInches;

        [ObservableProperty]
        private double _printCanvasWidth;

        [ObservableProperty]
        private double _printCanvasHeight;

        [ObservableProperty]
        private double _boardOriginX;

        [ObservableProperty]
        private double _boardOriginY;

        [ObservableProperty]
        private double _boardRenderWidth;

        [ObservableProperty]
        private double _boardRenderHeight;
    }
}
