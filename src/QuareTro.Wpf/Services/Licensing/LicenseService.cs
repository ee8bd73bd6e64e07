/*
 * Decides whether the app may run, based on a stored license or a 14-day trial clock kept as files
 * in the app data directory. Initialize clears state, reads the license envelope encrypted with
 * Windows data protection, and only if that fails loads or starts the trial time. Each public
 * query calls Initialize first, so answers follow the current files. TryActivateAsync screens the
 * pasted key, activates through LannoTroLicenseClient under a per-machine device name, then writes
 * the envelope and marks the service licensed. Unreadable or incomplete files are deleted and
 * treated as absent.
 */
using System.IO;
using System.Text;
using System.Text.Json;
using System.Security.Cryptography;

namespace QuareTro.Wpf.Services.Licensing;

/// <summary>
/// Licensing through the license proxy (<c>activate.php</c> / <c>validate.php</c>).
/// Trial state and license envelope stay in the app data directory.
/// </summary>
public sealed class LicenseService
{
    /// <summary>
    /// GetActivationIntroText hard-codes "14-day" in its message, so that text has to track this
    /// value.
    /// </summary>
    private const int TrialDays = 14;

    private const string TrialFileName = "trial-state.json";

    /// <summary>
    /// Renaming this file leaves existing envelopes unread, and those users must activate again.
    /// </summary>
    private const string LicenseFileName = "lemon-license-envelope.bin";

    private static readonly JsonSerializerOptions JsonOpt =
        new() { PropertyNameCaseInsensitive = true };

    /// <summary>
    /// The same entropy is passed to both Protect and Unprotect. A different value makes existing
    /// envelopes fail to decrypt, and TryLoadLicenseEnvelope then deletes them.
    /// </summary>
    private static readonly byte[] ProtectedEntropy =
        Encoding.UTF8.GetBytes("QuareTro.LemonLicenseBlob.v1");

    private readonly LannoTroLicenseClient _licenseClient = new();

    /// <summary>
    /// There is a single shared instance because the constructor is private. Its properties change
    /// on every Initialize call.
    /// </summary>
    public static LicenseService Instance { get; } = new();

    public const string ActivationLimitReachedMessage =
        "Activation limit reached. Deactivate an old device in your Creem customer portal, or email sales@vendor.example.";

    private LicenseService()
    {
    }

    /// <summary>
    /// The directory is created on first access, so every path built from it can be written at
    /// once.
    /// </summary>
    private static string AppDir
    {
        get
        {
            var dir = AppDataPaths.AppDirectory;
            if (!Directory.Exists(dir))
                Directory.CreateDirectory(dir);
            return dir;
        }
    }

    private static string TrialPath => Path.Combine(AppDir, TrialFileName);

    private static string LicensePath => Path.Combine(AppDir, LicenseFileName);

    public bool IsLicensed { get; private set; }

    public DateTime TrialStartedUtc { get; private set; }

    /// <summary>
    /// The deadline is derived, never stored: a start at 09:00 UTC gives a deadline of 09:00 UTC
    /// fourteen days later.
    /// </summary>
    public DateTime TrialDeadlineUtc => TrialStartedUtc.AddDays(TrialDays);

    /// <summary>Stored license key, when activated.</summary>
    public string? StoredLicenseKey { get; private set; }

    /// <summary>Instance id for this PC, when activated.</summary>
    public string? StoredInstanceId { get; private set; }

    /// <summary>
    /// The order matters: the trial file is read or written only when no valid envelope was loaded.
    /// </summary>
    public void Initialize()
    {
        IsLicensed = false;
        StoredLicenseKey = null;
        StoredInstanceId = null;
        TryLoadLicenseEnvelope();
        if (IsLicensed)
            return;

        EnsureTrialClock();
    }

    public bool CanLaunch()
    {
        Initialize();
        if (IsLicensed)
            return true;

        // The comparison is inclusive, so launching is still allowed at the exact deadline
        // instant.
        return DateTime.UtcNow <= TrialDeadlineUtc;
    }

    public string GetStatusUiText()
    {
        Initialize();
        if (IsLicensed)
            return "Licensed for this Windows user profile. Your license key is stored locally (re-enter if you move to a new PC).";

        var nowUtc = DateTime.UtcNow;
        if (nowUtc > TrialDeadlineUtc)
            return "Trial period ended. Paste your license key from your purchase email.";

        // Hours are rounded up to whole days. For example, 30 hours left gives 30/24 = 1.25, which
        // Ceiling turns into 2 days, and 0.5 hours left still shows 1 day.
        var hoursLeft = Math.Max(0, (TrialDeadlineUtc - nowUtc).TotalHours);
        var daysLeft = (int)Math.Ceiling(hoursLeft / 24.0);
        return $"Trial active: about {daysLeft} day(s) left (ends {TrialDeadlineUtc:yyyy-MM-dd} UTC, first run {TrialStartedUtc:yyyy-MM-dd} UTC).";
    }

    public string GetActivationIntroText()
    {
        Initialize();
        if (IsLicensed)
            return "This copy is already licensed.";

        if (DateTime.UtcNow > TrialDeadlineUtc)
            return "Your 14-day trial has ended. Enter the license key from your purchase email.";

        // This uses the same rounding up as GetStatusUiText, so both texts show the same day
        // count.
        var daysLeft = (int)Math.Ceiling(Math.Max(0, (TrialDeadlineUtc - DateTime.UtcNow).TotalHours) / 24.0);
        return $"Welcome — about {daysLeft} day(s) left in your trial. You may enter a license key now or continue using the trial.";
    }

    /// <summary>Activates via the LannoTro license proxy.</summary>
    public async Task<LicenseActivationResult> TryActivateAsync(
        string pastedKey,
        CancellationToken cancellationToken = default)
    {
        Initialize();
        if (IsLicensed)
            return LicenseActivationResult.Ok();

        var key = pastedKey.Trim();
        if (key.Length == 0)
            return LicenseActivationResult.Fail("Paste the license key from your purchase email.");

        // Short letter-only input is rejected locally, before any network call is made.
        if (LooksLikeLegacyUnlockPhrase(key))
        {
            return LicenseActivationResult.Fail(
                "This app no longer accepts unlock phrases or passcodes. Paste the license key from your purchase email — it is longer and usually contains dashes.");
        }

        var deviceName = GetOrCreateDeviceName();
        var result = await _licenseClient.ActivateAsync(key, deviceName, cancellationToken);
        // ActivateAsync already maps success without an id to failure. This check also guards the
        // null-forgiving use of InstanceId below.
        if (!result.Success || string.IsNullOrWhiteSpace(result.InstanceId))
        {
            if (result.ActivationLimitReached)
                return LicenseActivationResult.ForActivationLimit();

            return LicenseActivationResult.Fail(result.Message);
        }

        try
        {
            // The envelope is saved before any state is set. If the write fails, the service stays
            // unlicensed and the next Initialize finds no envelope.
            SaveLicenseEnvelope(key, result.InstanceId!);
        }
        catch (Exception ex)
        {
            return LicenseActivationResult.Fail("Could not save license: " + ex.Message);
        }

        StoredLicenseKey = key;
        StoredInstanceId = result.InstanceId;

        IsLicensed = true;
        return LicenseActivationResult.Ok();
    }

    /// <summary>
    /// Reads the stored start time, normalizes it to UTC, pulls back starts set in the future, and
    /// rewrites the file on every call.
    /// </summary>
    private void EnsureTrialClock()
    {
        var now = DateTime.UtcNow;
        try
        {
            DateTime started;
            if (File.Exists(TrialPath))
            {
                var file = JsonSerializer.Deserialize<TrialFileDto>(File.ReadAllText(TrialPath), JsonOpt);
                started = file?.TrialStartedUtc ?? default;
                // A missing or default value restarts the trial now. An Unspecified kind is taken
                // as already UTC, and a Local kind is converted.
                started = started == default ? now : started.Kind switch
                {
                    DateTimeKind.Unspecified => DateTime.SpecifyKind(started, DateTimeKind.Utc),
                    DateTimeKind.Utc => started,
                    _ => started.ToUniversalTime()
                };

                // Only starts more than two minutes ahead of the current clock are replaced with
                // now.
                if (started > now.AddMinutes(2))
                    started = now;
            }
            else
            {
                started = now;
            }

            TrialStartedUtc = started;
            var dto = new TrialFileDto { TrialStartedUtc = TrialStartedUtc };
            File.WriteAllText(TrialPath, JsonSerializer.Serialize(dto, JsonOpt));
        }
        catch
        {
            TrialStartedUtc = now;
            try { File.Delete(TrialPath); } catch { /* ignore */ }
        }
    }

    private void TryLoadLicenseEnvelope()
    {
        try
        {
            if (!File.Exists(LicensePath))
                return;

            var encrypted = File.ReadAllBytes(LicensePath);
            // CurrentUser scope means only the same Windows user can decrypt. For any other
            // profile this throws, and the catch deletes the file.
            var plain = ProtectedData.Unprotect(encrypted, ProtectedEntropy, DataProtectionScope.CurrentUser);
            var stored = JsonSerializer.Deserialize<StoredLicenseDto>(Encoding.UTF8.GetString(plain), JsonOpt);
            // An envelope that decrypts but lacks a key or instance id is deleted, and the service
            // stays unlicensed.
            if (stored is null ||
                string.IsNullOrWhiteSpace(stored.LicenseKey) ||
                string.IsNullOrWhiteSpace(stored.InstanceId))
            {
                File.Delete(LicensePath);
                return;
            }

            StoredLicenseKey = stored.LicenseKey.Trim();
            StoredInstanceId = stored.InstanceId.Trim();
            IsLicensed = true;
        }
        catch
        {
            try { File.Delete(LicensePath); } catch { /* ignore */ }
            IsLicensed = false;
            StoredLicenseKey = null;
            StoredInstanceId = null;
        }
    }

    /// <summary>
    /// Exceptions are not caught here. They reach TryActivateAsync, which reports them as a save
    /// failure.
    /// </summary>
    private static void SaveLicenseEnvelope(string licenseKey, string instanceId)
    {
        var dto = new StoredLicenseDto { LicenseKey = licenseKey.Trim(), InstanceId = instanceId.Trim() };
        var plaintext = JsonSerializer.SerializeToUtf8Bytes(dto, JsonOpt);
        var encrypted = ProtectedData.Protect(plaintext, ProtectedEntropy, DataProtectionScope.CurrentUser);
        File.WriteAllBytes(LicensePath, encrypted);
    }

    /// <summary>
    /// Sent to the license API as <c>instance_name</c> on activate.
    /// </summary>
    private static string GetOrCreateDeviceName()
    {
        // Once stored, the same name is sent on every later activation from this profile.
        var stored = PreferencesStore.Get("license_device_name_v1", string.Empty).Trim();
        if (stored.Length > 0)
            return stored;

        var defaultName = Environment.MachineName.Trim();
        if (defaultName.Length == 0)
            defaultName = "QuareTro-PC";

        // Machine names longer than 64 characters are cut to their first 64.
        if (defaultName.Length > 64)
            defaultName = defaultName[..64];

        PreferencesStore.Set("license_device_name_v1", defaultName);
        return defaultName;
    }

    /// <summary>
    /// Returns true for 3 to 48 characters made only of letters, spaces or underscores. For
    /// example, "open sesame" gives true, "ABCD-1234" gives false because of the dash, and any
    /// digit also gives false.
    /// </summary>
    internal static bool LooksLikeLegacyUnlockPhrase(string licenseKey)
    {
        if (licenseKey.Length < 3 || licenseKey.Length > 48)
            return false;

        if (licenseKey.Contains('-', StringComparison.Ordinal))
            return false;

        return licenseKey.All(c => char.IsLetter(c) || c == ' ' || c == '_');
    }

    private sealed record TrialFileDto
    {
        public DateTime TrialStartedUtc { get; init; }
    }

    private sealed record StoredLicenseDto
    {
        public string LicenseKey { get; init; } = string.Empty;

        public string InstanceId { get; init; } = string.Empty;
    }

    /// <summary>
    /// Keeps a single text file in the app directory, whatever key is passed. Get returns the
    /// trimmed contents, or the default when the file is missing or unreadable, and Set lets write
    /// errors propagate.
    /// </summary>
    private static class PreferencesStore
    {
        private static string Path => System.IO.Path.Combine(AppDir, "license-device-name.txt");

        public static string Get(string key, string defaultValue)
        {
            try
            {
                return File.Exists(Path) ? File.ReadAllText(Path).Trim() : defaultValue;
            }
            catch
            {
                return defaultValue;
            }
        }

        public static void Set(string key, string value) => File.WriteAllText(Path, value);
    }
}
