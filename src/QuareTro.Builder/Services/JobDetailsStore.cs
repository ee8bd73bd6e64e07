using System.IO;
using System.Text.Json;
using QuareTro.Builder.Core;
using QuareTro.Wpf.Services;

namespace QuareTro.Builder.Services;

/// <summary>
/// The one job record shared by every tab, kept as JSON in the per-user app folder. Save runs on
/// every keystroke, so neither call throws: a missing or unreadable file leaves the record as it
/// is, and a failed write is ignored.
/// </summary>
public static class JobDetailsStore
{
    private const string FileName = "job-details.json";

    private static readonly JsonSerializerOptions JsonOpt = new() { WriteIndented = true };

    private static string FilePath => Path.Combine(AppDataPaths.AppDirectory, FileName);

    /// <summary>Copies the saved fields into <paramref name="job"/>; false when nothing was loaded.</summary>
    public static bool TryLoadInto(JobDetails job)
    {
        try
        {
            if (!File.Exists(FilePath))
                return false;

            var saved = JsonSerializer.Deserialize<JobDetails>(File.ReadAllText(FilePath), JsonOpt);
            if (saved is null)
                return false;

            job.JobName = saved.JobName ?? string.Empty;
            job.ReportDate = saved.ReportDate;
            job.PreparedBy = saved.PreparedBy ?? string.Empty;
            job.SiteAddress = saved.SiteAddress ?? string.Empty;
            job.Customer = saved.Customer ?? string.Empty;
            job.Notes = saved.Notes ?? string.Empty;
            return true;
        }
        catch
        {
            return false;
        }
    }

    public static void Save(JobDetails job)
    {
        try
        {
            Directory.CreateDirectory(AppDataPaths.AppDirectory);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(job, JsonOpt));
        }
        catch
        {
            // The next edit or the close saves again.
        }
    }
}
