namespace QuareTro.Builder.Core;

/// <summary>
/// One spindle on the railing plan, in inches, with its side's normal pointing into the deck.
/// </summary>
public sealed record DeckRailingSpindleTick(
    double XInches,
    double YInches,
    double NormalX,
    double NormalY);
