using System.Text.Json;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Win32;
using QuareTro.Core.Geometry;
using QuareTro.Core.Models;
using QuareTro.Core.PostPlacement;
using QuareTro.Core.Samples;
using QuareTro.Core.Settings;
using QuareTro.Wpf.DryRuns;
using QuareTro.Wpf.Settings;
using WpfColor = global::System.Windows.Media.Color;

using WpfSize = global::System.Windows.Size;

namespace QuareTro.Wpf.ViewModels
{
    public partial class MainViewModel : ObservableObject
    {
        /// <summary>
        /// The toolkit's source generator turns each field below into a public property with change
        /// notification, so bindings and code should use that generated property, not the field.
        /// Setting the field directly raises no change event.
        /// </summary>
        [ObservableProperty] private bool assumeVisibleGrainForTesting;
        [ObservableProperty] private int sheetGrainEdgeIndex;
        [ObservableProperty] private string partGrainDirectionLabel;
        [ObservableProperty] private bool materialHasGrain;
        [ObservableProperty] private bool matchGrainDirection;
        [ObservableProperty] private double solidBoardLength;
        [ObservableProperty] private double solidKerfWidth;
        [ObservableProperty] private double solidExtraWidth;
        [ObservableProperty] private double solidExtraLength;
        [ObservableProperty] private double solidCrosscutGap;
        [ObservableProperty] private double solidEdgeTrim;
        [ObservableProperty] private double solidBoardStartTrim;
        [ObservableProperty] private double solidBoardEndTrim;
        /// <summary>
        /// This value carries its unit in its name. The other solid-wood lengths above have no unit
        /// suffix.
        /// </summary>
        [ObservableProperty] private double solidNominalThicknessInches;
        [ObservableProperty] private string solidAdditionalStockWidthsCsv;
        [ObservableProperty] private bool usePreferredSolidStockWidths;
        [ObservableProperty] private string solidWoodSettingsSaveHint;
        [ObservableProperty] private DimensionDisplayMode dimensionDisplayMode;
        [ObservableProperty] private string partGroupColumnHeader;
        [ObservableProperty] private bool inputLengthThenWidthForSheetParts;
        /// <summary>
        /// The room dimensions are in feet and the piece dimensions are in inches. Keep each suffix
        /// matched to the value it holds, because any coverage math must convert between the two
        /// units.
        /// </summary>
        [ObservableProperty] private double coverageRoomLengthFeet;
        [ObservableProperty] private double coverageRoomWidthFeet;
        [ObservableProperty] private double coveragePieceLengthInches;
        [ObservableProperty] private double coveragePieceWidthInches;
        [ObservableProperty] private double coverageWastePercent;
        [ObservableProperty] private double coverageUnitCost;
        /// <summary>
        /// These two are plain integer indices. They have no named values, so their meaning rests
        /// on whatever supplies them.
        /// </summary>
        [ObservableProperty] private int coverageDirectionIndex;
        [ObservableProperty] private int coverageRoomShapeIndex;
        [ObservableProperty] private double coverageLNotchWidthFeet;
        [ObservableProperty] private double coverageLNotchDepthFeet;
        [ObservableProperty] private double coverageSecondRectLengthFeet;
        [ObservableProperty] private double coverageSecondRectWidthFeet;
        [ObservableProperty] private double coverageSecondRectOffsetXFeet;
    }
}
