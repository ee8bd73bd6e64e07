namespace QuareTro.Builder.Core;

/// <summary>
/// One printed page for a tab: title, job details, the tab's layout lines, sheet count, order
/// lines (one per line break) and the footer disclaimer.
/// </summary>
public sealed record TabViewReport(
    BuilderTabKind Tab,
    string TabTitle,
    JobDetails Job,
    IReadOnlyList<string> ViewDetailLines,
    string SheetCountLine,
    string OrderLine,
    string Disclaimer);
