namespace QuareTro.Builder.Core;

/// <summary>Disclaimer text for printed pages, condensed from the startup disclaimer.</summary>
public static class ProductDisclaimer
{
    private const string OnePageCaveat =
        "Estimate only: counts, dimensions, and diagrams are approximations from the sizes entered. " +
        "No structural loads, framing, or building codes are checked. Verify measurements on site and totals against approved plans before ordering or cutting. " +
        "The developer is not liable for delays, ordering or field errors, or material variances.";

    /// <summary>The tab's own note followed by the general caveat.</summary>
    public static string OnePageFooter(string tabNote) =>
        string.IsNullOrWhiteSpace(tabNote) ? OnePageCaveat : $"{tabNote.Trim()} {OnePageCaveat}";
}
