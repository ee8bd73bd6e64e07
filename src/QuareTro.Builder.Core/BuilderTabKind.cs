/*
 * Names the builder's tabs, from the garage example to the production job sheet.
 */
namespace QuareTro.Builder.Core;

public enum BuilderTabKind
{
    GarageExample,
    Walls,
    Floor,
    Deck,
    Roof,
    Shed,
    ProductionJobSheet
}
