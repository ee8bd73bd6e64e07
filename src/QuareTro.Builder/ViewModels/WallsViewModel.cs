using QuareTro.Builder.Core;
using QuareTro.Builder.Core.Export;

namespace QuareTro.Builder.ViewModels;

/// <summary>
/// Custom wall tab inputs and the texts its labels show. Recalculate lays out the same wall that
/// MainWindow.DrawPreview draws: the same stock, hang direction, stagger rule and openings.
/// </summary>
public sealed class WallsViewModel
{
    public double WallLengthFeet { get; set; }
    public double WallHeightFeet { get; set; }
    public double WastePercent { get; set; }
    public int StockIndex { get; set; }
    public int MaterialIndex { get; set; }

    /// <summary>Index 1 hangs sheets vertically; any other index, horizontally.</summary>
    public int DirectionIndex { get; set; }

    /// <summary>Offsets alternate courses by half the sheet side that runs along the wall.</summary>
    public bool UseHalfSheetStagger { get; set; }

    public IReadOnlyList<WallOpening> Openings { get; set; } = Array.Empty<WallOpening>();

    public string SummaryText { get; private set; } = string.Empty;
    public string SheetCountText { get; private set; } = "Sheets: —";
    public string OrderLineText { get; private set; } = string.Empty;

    /// <summary>
    /// An invalid layout puts its message in the summary and blanks the sheet and order texts.
    /// </summary>
    public void Recalculate()
    {
        var stock = PanelCatalog.StockFromIndex(StockIndex);
        var material = PanelCatalog.WallMaterialFromIndex(MaterialIndex);
        var hang = DirectionIndex == 1 ? PanelHangDirection.Vertical : PanelHangDirection.Horizontal;
        var stagger = UseHalfSheetStagger ? WallPanelLayout.DefaultStaggerInches(stock, hang) : 0d;
        var layout = WallPanelLayout.Layout(
            new WallLayoutInput(WallLengthFeet, WallHeightFeet, stock, hang, stagger, Openings),
            WastePercent);

        if (!layout.IsValid)
        {
            SummaryText = layout.Message ?? "Invalid wall size.";
            SheetCountText = "Sheets: —";
            OrderLineText = string.Empty;
            return;
        }

        SummaryText =
            $"Wall {WallLengthFeet:0.#}×{WallHeightFeet:0.#} ft · {PanelCatalog.StockLabel(stock)} · {OffcutExportMaterial.FromPanel(material).Label} · " +
            $"{(hang == PanelHangDirection.Horizontal ? "horizontal" : "vertical")} run · {(stagger > 0 ? "stagger" : "no stagger")} · " +
            $"{layout.BaseSheetCount} pieces · {layout.Openings.Count} openings";
        SheetCountText = $"Sheets: {layout.SheetsWithWaste} (base {layout.BaseSheetCount}, waste {WastePercent:0.#}%)";
        OrderLineText = PanelCatalog.OrderLine(layout.SheetsWithWaste, stock, material);
    }
}
