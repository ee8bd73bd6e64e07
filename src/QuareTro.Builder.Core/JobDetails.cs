namespace QuareTro.Builder.Core;

/// <summary>
/// The job record shared by every tab and printed at the top of each page; the report date
/// defaults to today.
/// </summary>
public sealed class JobDetails
{
    public string JobName { get; set; } = string.Empty;
    public DateOnly ReportDate { get; set; } = DateOnly.FromDateTime(DateTime.Today);
    public string PreparedBy { get; set; } = string.Empty;
    public string SiteAddress { get; set; } = string.Empty;
    public string Customer { get; set; } = string.Empty;
    public string Notes { get; set; } = string.Empty;

    /// <summary>Label and value of each field in print order, the date in the local short format.</summary>
    public IEnumerable<(string Label, string Value)> PrintFields()
    {
        yield return ("Job name", JobName);
        yield return ("Report date", ReportDate.ToString("d"));
        yield return ("Prepared by", PreparedBy);
        yield return ("Site address", SiteAddress);
        yield return ("Customer", Customer);
        yield return ("Notes", Notes);
    }
}
