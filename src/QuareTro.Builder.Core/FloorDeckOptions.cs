/*
 * Declares the option lists for deck board size presets and materials, panel hang direction and
 * floor underlayment material.
 */
namespace QuareTro.Builder.Core;

public enum DeckBoardPreset
{
    TwoBySixx8,
    TwoBySixx10,
    TwoBySixx12,
    TwoBySixx16,
    FiveQuarterSixx8,
    FiveQuarterSixx12
}

public enum DeckBoardMaterial
{
    PressureTreated,
    Cedar,
    Composite
}

public enum PanelHangDirection
{
    Horizontal,
    Vertical
}

public enum FloorUnderlaymentMaterial
{
    UnderlaymentFoam,
    UnderlaymentFeltQuarter,
    UnderlaymentPlywoodSubfloor
}
