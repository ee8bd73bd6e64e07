namespace QuareTro.Builder.Core;

/// <summary>
/// Counts the whole stock sheets needed to cut every piece of a layout, reusing offcuts: pieces
/// are packed largest first into the free rectangles left on sheets already started (guillotine
/// cuts, no rotation, so grain and hang direction stay as laid out).
/// </summary>
public static class PanelStockCounter
{
    private const double Tolerance = 0.01;

    /// <summary>
    /// The sheet is oriented like the layout: its long side runs along X when the hang is
    /// horizontal, its short side when vertical. A piece larger than the sheet takes as many whole
    /// sheets as cover it.
    /// </summary>
    public static int CountSheets(
        IReadOnlyList<PanelPlacement> placements,
        PanelStockPreset stock,
        PanelHangDirection direction)
    {
        var (sheetW, sheetH) = OrientedSheet(stock, direction);

        var sheets = new List<List<(double W, double H)>>();
        var oversized = 0;
        var pieces = placements
            .Where(p => p.WidthInches > Tolerance && p.HeightInches > Tolerance)
            .OrderByDescending(p => p.HeightInches)
            .ThenByDescending(p => p.WidthInches);

        foreach (var piece in pieces)
        {
            var (w, h) = (piece.WidthInches, piece.HeightInches);
            if (w > sheetW + Tolerance || h > sheetH + Tolerance)
            {
                oversized += (int)Math.Ceiling(w / sheetW - Tolerance) * (int)Math.Ceiling(h / sheetH - Tolerance);
                continue;
            }

            var placed = false;
            foreach (var free in sheets)
            {
                if (TryPlace(free, w, h))
                {
                    placed = true;
                    break;
                }
            }

            if (!placed)
            {
                var free = new List<(double W, double H)> { (sheetW, sheetH) };
                TryPlace(free, w, h);
                sheets.Add(free);
            }
        }

        return sheets.Count + oversized;
    }

    /// <summary>Stock sheet size as laid: along the face (X) first, then across it (Y).</summary>
    internal static (double AlongX, double AlongY) OrientedSheet(PanelStockPreset stock, PanelHangDirection direction)
    {
        var (longSide, shortSide) = WallPanelLayout.StockInches(stock);
        return direction == PanelHangDirection.Horizontal ? (longSide, shortSide) : (shortSide, longSide);
    }

    /// <summary>
    /// Puts the piece in the smallest free rectangle that holds it and splits the rest along the
    /// shorter leftover side, keeping the larger offcut whole.
    /// </summary>
    private static bool TryPlace(List<(double W, double H)> free, double w, double h)
    {
        var best = -1;
        for (var i = 0; i < free.Count; i++)
        {
            if (w <= free[i].W + Tolerance && h <= free[i].H + Tolerance &&
                (best < 0 || free[i].W * free[i].H < free[best].W * free[best].H))
                best = i;
        }

        if (best < 0)
            return false;

        var (fw, fh) = free[best];
        free.RemoveAt(best);
        var restW = fw - w;
        var restH = fh - h;
        var (right, top) = restW < restH
            ? ((restW, h), (fw, restH))
            : ((restW, fh), (w, restH));
        if (right.Item1 > Tolerance && right.Item2 > Tolerance)
            free.Add(right);
        if (top.Item1 > Tolerance && top.Item2 > Tolerance)
            free.Add(top);
        return true;
    }
}
