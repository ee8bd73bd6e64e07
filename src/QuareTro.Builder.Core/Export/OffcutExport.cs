/*
 * Builds and writes a JSON cut list of panel pieces. AddPlacements collects (source, placement)
 * pairs, repeating a set if asked, in the shape FromPlacements reads. FromPlacements merges the
 * pairs into one row per label and rounded size, with a count in Quantity. OffcutExportMaterial
 * supplies the material label and thickness for those rows from the panel, floor and deck enums.
 * WriteFile serialises a document holding the rows to a file as indented camelCase JSON.
 */
using System.IO;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace QuareTro.Builder.Core.Export;

/// <summary>
/// Cut-list document for other tools to parse: the panel pieces the estimator actually cut
/// after openings and stagger, grouped by label and size.
/// </summary>
public sealed class OffcutExportDocument
{
    /// <summary>
    /// New documents get version 1 through the FormatVersion initialiser.
    /// </summary>
    public const int CurrentFormatVersion = 1;

    public int FormatVersion { get; set; } = CurrentFormatVersion;
    public string SourceProduct { get; set; } = "QuareTro Builder";
    public OffcutExportJob Job { get; set; } = new();
    public List<OffcutExportPiece> Pieces { get; set; } = [];
}

public sealed class OffcutExportJob
{
    public string JobName { get; set; } = string.Empty;
    public string SiteAddress { get; set; } = string.Empty;
    public string Customer { get; set; } = string.Empty;
    /// <summary>
    /// Defaults to the local date when the object is constructed, so a deserialised document
    /// without this field also gets the current date.
    /// </summary>
    public DateOnly ReportDate { get; set; } = DateOnly.FromDateTime(DateTime.Today);
}

public sealed class OffcutExportPiece
{
    public string Label { get; set; } = string.Empty;
    /// <summary>0 = stock sheet (full or trimmed), 1 = solid strip from layout.</summary>
    public int Kind { get; set; }
    public string Material { get; set; } = string.Empty;
    public double ThicknessIn { get; set; }
    public double WidthIn { get; set; }
    public double LengthIn { get; set; }
    /// <summary>
    /// FromPlacements overwrites this with the group size, so exported rows always have a quantity
    /// of 1 or more.
    /// </summary>
    public int Quantity { get; set; } = 1;
}

public static class OffcutExportMaterial
{
    /// <summary>
    /// Any PanelMaterial value not matched here falls through to 1/2 inch standard drywall at 0.5
    /// in.
    /// </summary>
    public static (string Label, double ThicknessIn) FromPanel(PanelMaterial material) =>
        material switch
        {
            PanelMaterial.DrywallFiveEighthsTypeX => ("5/8\" Type X drywall", 0.625),
            PanelMaterial.DrywallMoistureResistant => ("1/2\" moisture-resistant drywall", 0.5),
            PanelMaterial.SheathingPlywoodHalfInch => ("1/2\" plywood sheathing (CDX)", 0.5),
            PanelMaterial.SheathingOsbSevenSixteenth => ("7/16\" OSB sheathing", 0.4375),
            _ => ("1/2\" standard drywall", 0.5)
        };

    /// <summary>
    /// UnderlaymentFoam, and any unmatched value, becomes foam/fiber underlayment at 0.5 in.
    /// </summary>
    public static (string Label, double ThicknessIn) FromFloor(FloorUnderlaymentMaterial material) =>
        material switch
        {
            FloorUnderlaymentMaterial.UnderlaymentFeltQuarter => ("1/4\" felt / paper underlayment", 0.25),
            FloorUnderlaymentMaterial.UnderlaymentPlywoodSubfloor => ("1/2\" plywood subfloor panel", 0.5),
            _ => ("Foam/fiber floor underlayment", 0.5)
        };

    /// <summary>
    /// PressureTreated, and any unmatched value, becomes a 1.5 in pressure-treated board.
    /// </summary>
    public static (string Label, double ThicknessIn) FromDeck(DeckBoardMaterial material) =>
        material switch
        {
            DeckBoardMaterial.Cedar => ("Cedar deck board", 1.5),
            DeckBoardMaterial.Composite => ("Composite deck board", 1.0),
            _ => ("Pressure-treated deck board", 1.5)
        };
}

public static class OffcutExportPieces
{
    /// <summary>
    /// These values follow the 0/1 meaning documented on OffcutExportPiece.Kind.
    /// </summary>
    public const int KindSheet = 0;
    public const int KindSolid = 1;

    public static List<OffcutExportPiece> FromPlacements(
        IEnumerable<(string Label, PanelPlacement Placement)> placements,
        string materialName,
        double thicknessIn,
        int kind = KindSheet)
    {
        var rows = new List<OffcutExportPiece>();
        // Sizes are rounded to 2 decimals before grouping, so 47.999 and 48.001 both key as 48 and
        // merge into one row; placement height becomes the piece length.
        var groups = placements
            .GroupBy(p => (
                p.Label,
                Width: Math.Round(p.Placement.WidthInches, 2),
                Length: Math.Round(p.Placement.HeightInches, 2)))
            .OrderBy(g => g.Key.Label)
            .ThenBy(g => g.Key.Width);

        foreach (var group in groups)
        {
            var (sheetLabel, width, length) = group.Key;
            rows.Add(new OffcutExportPiece
            {
                Label = $"{sheetLabel} {width:0.##}×{length:0.##} in",
                Kind = kind,
                Material = materialName,
                ThicknessIn = thicknessIn,
                WidthIn = width,
                LengthIn = length,
                Quantity = group.Count()
            });
        }

        return rows;
    }

    public static void AddPlacements(
        List<(string Source, PanelPlacement Placement)> target,
        string source,
        IEnumerable<PanelPlacement> placements,
        int repeat = 1)
    {
        // Zero or negative repeat adds nothing. Repeat 3 appends every placement three times,
        // enumerating the sequence once per pass.
        if (repeat < 1)
            return;

        for (var r = 0; r < repeat; r++)
        {
            foreach (var placement in placements)
                target.Add((source, placement));
        }
    }
}

public static class OffcutExportWriter
{
    /// <summary>
    /// Shared options; camelCase turns FormatVersion into "formatVersion" in the output.
    /// </summary>
    private static readonly JsonSerializerOptions Options = new()
    {
        WriteIndented = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase
    };

    public static void WriteFile(string path, OffcutExportDocument document)
    {
        var json = JsonSerializer.Serialize(document, Options);
        // WriteAllText replaces any existing file at the path.
        File.WriteAllText(path, json);
    }
}
