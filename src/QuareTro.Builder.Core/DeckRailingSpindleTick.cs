namespace QuareTro.Builder.Core;

/// <summary>
/// Positional record: value equality, Deconstruct into four doubles, and generated ToString.
/// </summary>
public sealed record DeckRailingSpindleTick(
    double XInches,
    double YInches,
    double NormalX,
    double NormalY);
