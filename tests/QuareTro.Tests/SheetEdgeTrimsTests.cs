using QuareTro.Models;

namespace QuareTro.Tests;

public class SheetEdgeTrimsTests
{
    [Fact]
    public void SwappedSheetTrimsFollowTheTransposedSides()
    {
        var trims = new SheetEdgeTrims(Left: 2, Right: 1, Top: 5, Bottom: 3);

        var swapped = trims.ForSwappedSheetDimensions();

        Assert.Equal(new SheetEdgeTrims(5, 3, 2, 1), swapped);
        Assert.Equal(trims.UsableHeight(96), swapped.UsableWidth(96));
        Assert.Equal(trims.UsableWidth(48), swapped.UsableHeight(48));
    }
}
