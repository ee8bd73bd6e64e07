/*
 * Holds fixed help text on solid-wood panel mode at three lengths: a full body, a short decision
 * block, one-line summaries for the off and on states, and a tip. All are constants built from
 * plain literals.
 */
namespace QuareTro.Wpf;

internal static class SolidPanelModeHelpText
{
    public const string DialogTitle = "Panel mode (solid wood)";

    /// <summary>
    /// The same two bullet lines are typed again inside Body rather than reused from here, so an
    /// edit to one copy must be repeated in the other to keep them matching.
    /// </summary>
    public const string QuickDecision =
        "QUICK DECISION\n" +
        "• Mixed cabinet, lots of narrow rips — OFF\n" +
        "• Wide glued panels from 6\"/8\" stock — ON";

    /// <summary>
    /// Built with + from regular literals, which the compiler joins into one constant. Each \n
    /// marks a break and each \" yields the quote in 6"/8".
    /// </summary>
    public const string Body =
        "Panel mode applies to SOLID WOOD jobs (boards, not plywood). It only changes which " +
        "nominal board width the optimizer plans for each part.\n\n" +
        "QUICK DECISION\n" +
        "• Mixed cabinet, lots of narrow rips — OFF\n" +
        "• Wide glued panels from 6\"/8\" stock — ON\n\n" +
        "OFF — natural rip widths\n" +
        "• Each part uses stock close to its own rip width (plus Extra width).\n" +
        "• Best for rails, stiles, trim, drawer parts, and face-frame work.\n\n" +
        "ON — preferred width list (glue-up workflow)\n" +
        "• Each part maps to the next width on your list " +
        "(Settings → Solid wood → Additional stock widths, e.g. 3,4,5,6,8).\n" +
        "• Best when you glue wide panels from standard board widths.\n" +
        "• Does not count glue-up labor — only picks a wider nominal board.\n\n" +
        "TIP\n" +
        "• Output too wide on a normal job? Turn Panel mode OFF, set Extra width near 0 " +
        "for a test run, then re-optimize.";

    public const string SettingsOffSummary =
        "Panel mode OFF: natural rip widths (part width + allowances). Mixed cabinet / narrow rips.";

    public const string SettingsOnSummary =
        "Panel mode ON: maps parts into your preferred width list for wide panel glue-up from 6\"/8\" (etc.) stock.";

    public const string SettingsTip =
        "Quick decision: mixed cabinet with narrow rips — OFF. Wide glued panels — ON.";
}
