/*
 * Maps UI selection indexes to deck board presets and materials, then turns those choices into
 * board sizes in inches and shopping-list text. Any index that is not matched falls back to a 2×6
 * × 8′ pressure-treated board.
 */
namespace QuareTro.Builder.Core;

/// <summary>Shop list entry for nominal deck boards.</summary>
public static class DeckBoardCatalog
{
    public const double StandardFaceWidthInches = 5.5;

    /// <summary>
    /// Each length is nominal feet times 12. The default arm covers TwoBySixx8 and any unlisted
    /// value, which gives 96 in.
    /// </summary>
    public static double BoardLengthInches(DeckBoardPreset preset) => preset switch
    {
        DeckBoardPreset.TwoBySixx10 => 10 * 12,
        DeckBoardPreset.TwoBySixx12 => 12 * 12,
        DeckBoardPreset.TwoBySixx16 => 16 * 12,
        DeckBoardPreset.FiveQuarterSixx8 => 8 * 12,
        DeckBoardPreset.FiveQuarterSixx12 => 12 * 12,
        _ => 8 * 12,
    };

    /// <summary>
    /// The face width is 5.5 in for every preset, 5/4 boards included, unless the caller passes
    /// another width.
    /// </summary>
    public static (double LengthInches, double WidthInches) BoardInches(
        DeckBoardPreset preset,
        double faceWidthInches = StandardFaceWidthInches) =>
        (BoardLengthInches(preset), faceWidthInches);

    /// <summary>
    /// Index 0, negative values and anything above 5 all give TwoBySixx8.
    /// </summary>
    public static DeckBoardPreset PresetFromIndex(int index) => index switch
    {
        1 => DeckBoardPreset.TwoBySixx10,
        2 => DeckBoardPreset.TwoBySixx12,
        3 => DeckBoardPreset.TwoBySixx16,
        4 => DeckBoardPreset.FiveQuarterSixx8,
        5 => DeckBoardPreset.FiveQuarterSixx12,
        _ => DeckBoardPreset.TwoBySixx8,
    };

    public static DeckBoardMaterial MaterialFromIndex(int index) => index switch
    {
        1 => DeckBoardMaterial.Cedar,
        2 => DeckBoardMaterial.Composite,
        _ => DeckBoardMaterial.PressureTreated,
    };

    public static string BoardLabel(DeckBoardPreset preset) => preset switch
    {
        DeckBoardPreset.TwoBySixx10 => "2×6 × 10′",
        DeckBoardPreset.TwoBySixx12 => "2×6 × 12′",
        DeckBoardPreset.TwoBySixx16 => "2×6 × 16′",
        DeckBoardPreset.FiveQuarterSixx8 => "5/4×6 × 8′",
        DeckBoardPreset.FiveQuarterSixx12 => "5/4×6 × 12′",
        _ => "2×6 × 8′",
    };

    public static string MaterialLabel(DeckBoardMaterial material) => material switch
    {
        DeckBoardMaterial.Cedar => "cedar decking",
        DeckBoardMaterial.Composite => "composite decking",
        _ => "pressure-treated decking",
    };

    /// <summary>
    /// For example, OrderLine(1, TwoBySixx12, Cedar) gives "1 board · 2×6 × 12′ · cedar decking ·
    /// deck". Any count other than 1, including 0, is pluralised.
    /// </summary>
    public static string OrderLine(int boardCount, DeckBoardPreset preset, DeckBoardMaterial material) =>
        $"{boardCount} board{(boardCount == 1 ? "" : "s")} · {BoardLabel(preset)} · {MaterialLabel(material)} · deck";
}
