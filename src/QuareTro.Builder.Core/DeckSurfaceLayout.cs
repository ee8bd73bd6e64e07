namespace QuareTro.Builder.Core;

/// <summary>
/// Deck boards laid like sheets, with the board (length × face width) as the module: Horizontal
/// runs boards along the deck length, Vertical along its width. Staggered courses shift butt
/// joints by half a board.
/// </summary>
public static class DeckSurfaceLayout
{
    public static WallLayoutResult Layout(
        double lengthFeet,
        double widthFeet,
        DeckBoardPreset board,
        PanelHangDirection direction,
        bool staggerButtJoints,
        double wastePercent,
        double faceWidthInches = DeckBoardCatalog.StandardFaceWidthInches)
    {
        if (lengthFeet <= 0 || widthFeet <= 0)
            return WallPanelLayout.Empty("Enter deck length and width greater than zero.");
        if (faceWidthInches <= 0)
            return WallPanelLayout.Empty("Enter a board face width greater than zero.");

        var (boardLength, faceWidth) = DeckBoardCatalog.BoardInches(board, faceWidthInches);
        var input = new WallLayoutInput(
            lengthFeet,
            widthFeet,
            PanelStockPreset.Size4x8,
            direction,
            staggerButtJoints ? boardLength / 2 : 0,
            null);
        return WallPanelLayout.Layout(input, wastePercent, (boardLength, faceWidth));
    }
}
