using System.Collections.ObjectModel;
using System.Windows.Media;
using CommunityToolkit.Mvvm.ComponentModel;

namespace QuareTro.Wpf.ViewModels;

public partial class MainViewModel : ObservableObject
{
    public partial class SolidBoardLayoutViewModel : ObservableObject
    {
        /// <summary>
        /// Each [ObservableProperty] field becomes a generated public property (Label here) that
        /// raises change notification, which is why these classes and MainViewModel are partial.
        /// </summary>
        [ObservableProperty]
        private string label = string.Empty;

        [ObservableProperty]
        private string cutListSummary = string.Empty;

        [ObservableProperty]
        private string boardDimensionOverlayLabel = string.Empty;

        /// <summary>
        /// Get-only, so the collection is never replaced and bindings stay attached; change it by
        /// adding and removing items.
        /// </summary>
        public ObservableCollection<PartLayoutViewModel> Parts { get; } = new();
    }

    public partial class SolidBracketLayoutViewModel : ObservableObject
    {
        [ObservableProperty]
        private string name = string.Empty;

        [ObservableProperty]
        private double width;

        [ObservableProperty]
        private double boardLength;

        [ObservableProperty]
        private string nominalStockLabel = string.Empty;

        [ObservableProperty]
        private int boardsUsed;

        [ObservableProperty]
        private int placedParts;

        [ObservableProperty]
        private double wastePercent;

        [ObservableProperty]
        private double efficiencyPercent;

        public ObservableCollection<SolidBoardLayoutViewModel> Boards { get; } = new();
    }

    public partial class CoveragePreviewCourseViewModel : ObservableObject
    {
        [ObservableProperty]
        private string label = string.Empty;

        public ObservableCollection<CoveragePreviewPieceViewModel> Pieces { get; } = new();
    }

    public partial class CoveragePreviewPieceViewModel : ObservableObject
    {
        [ObservableProperty]
        private string label = string.Empty;

        [ObservableProperty]
        private double displayWidth = 40;

        /// <summary>
        /// Each instance builds its own brush, so changing one piece's brush does not affect other
        /// pieces.
        /// </summary>
        [ObservableProperty]
        private SolidColorBrush fill = new(Color.FromRgb(95, 129, 186));
    }

    public partial class CoverageFloorPieceViewModel : ObservableObject
    {
        [ObservableProperty]
        private double x;

        [ObservableProperty]
        private double y;

        [ObservableProperty]
        private double width = 20;

        [ObservableProperty]
        private double height = 12;

        [ObservableProperty]
        private SolidColorBrush fill = new(Color.FromRgb(95, 129, 186));

        [ObservableProperty]
        private string toolTip = string.Empty;
    }

    /// <summary>
    /// Only Left is required, so a row holds one, two or three layouts.
    /// </summary>
    public sealed class SheetPairRowViewModel
    {
        public required SheetLayoutViewModel Left { get; init; }
        public SheetLayoutViewModel? Right { get; init; }
        public SheetLayoutViewModel? Third { get; init; }
        /// <summary>
        /// Right and Third are init-only, so these flags never change after construction and need
        /// no change notification.
        /// </summary>
        public bool HasRight => Right is not null;
        public bool HasThird => Third is not null;
    }
}
