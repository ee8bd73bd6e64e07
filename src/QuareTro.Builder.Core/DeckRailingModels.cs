/*
 * Records for a deck railing: which of the four edges are railed, the spacing and baluster limits,
 * and post points and segments in inches.
 */
namespace QuareTro.Builder.Core;

public sealed record DeckRailingSides(
    bool LengthTop,
    bool LengthBottom,
    bool WidthLeft,
    bool WidthRight);

public sealed record DeckRailingInput(
    double LengthFeet,
    double WidthFeet,
    DeckRailingSides Sides,
    double MaxPostSpacingFeet,
    double MaxClearBetweenSpindlesInches,
    double BalusterWidthInches);

public sealed record DeckRailingPost(double XInches, double YInches);

public sealed record DeckRailingSegment(double X1Inches, double Y1Inches, double X2Inches, double Y2Inches);
