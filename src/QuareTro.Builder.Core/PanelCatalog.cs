using QuareTro.Builder.Core.Export;

namespace QuareTro.Builder.Core;

/// <summary>
/// Stock and material choices of the panel tabs by combo index, with their labels and order
/// lines. Any index not listed gives the first item, so a bad index never throws.
/// </summary>
public static class PanelCatalog
{
    public static PanelStockPreset StockFromIndex(int index) => index switch
    {
        1 => PanelStockPreset.Size4x10,
        2 => PanelStockPreset.Size4x12,
        _ => PanelStockPreset.Size4x8,
    };

    public static string StockLabel(PanelStockPreset stock) => stock switch
    {
        PanelStockPreset.Size4x10 => "4×10",
        PanelStockPreset.Size4x12 => "4×12",
        _ => "4×8",
    };

    /// <summary>Wall material combo: 0 OSB, 1 plywood (the drywall choices are not offered).</summary>
    public static PanelMaterial WallMaterialFromIndex(int index) =>
        index == 1 ? PanelMaterial.SheathingPlywoodHalfInch : PanelMaterial.SheathingOsbSevenSixteenth;

    /// <summary>Roof material combo, in the same order as the wall combo.</summary>
    public static PanelMaterial RoofMaterialFromIndex(int index) => WallMaterialFromIndex(index);

    public static FloorUnderlaymentMaterial FloorMaterialFromIndex(int index) => index switch
    {
        1 => FloorUnderlaymentMaterial.UnderlaymentFeltQuarter,
        2 => FloorUnderlaymentMaterial.UnderlaymentPlywoodSubfloor,
        _ => FloorUnderlaymentMaterial.UnderlaymentFoam,
    };

    /// <summary>Same label as the cut-list export, so the order line and the export agree.</summary>
    public static string FloorMaterialLabel(FloorUnderlaymentMaterial material) =>
        OffcutExportMaterial.FromFloor(material).Label;

    /// <summary>
    /// Only a count of exactly 1 is singular: "15 sheets · 4×8 · 1/2" plywood sheathing (CDX) ·
    /// wall".
    /// </summary>
    public static string OrderLine(int sheets, PanelStockPreset stock, PanelMaterial material) =>
        Line(sheets, stock, OffcutExportMaterial.FromPanel(material).Label, "wall");

    public static string RoofOrderLine(int sheets, PanelStockPreset stock, PanelMaterial material) =>
        Line(sheets, stock, OffcutExportMaterial.FromPanel(material).Label, "roof");

    public static string FloorOrderLine(int sheets, PanelStockPreset stock, FloorUnderlaymentMaterial material) =>
        Line(sheets, stock, FloorMaterialLabel(material), "floor underlayment");

    internal static string Line(int sheets, PanelStockPreset stock, string material, string use) =>
        $"{sheets} sheet{(sheets == 1 ? "" : "s")} · {StockLabel(stock)} · {material} · {use}";
}
