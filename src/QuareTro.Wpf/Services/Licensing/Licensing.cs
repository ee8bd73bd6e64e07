/*
 * Holds the immutable results of licensing calls: LicenseActivationResult is returned by
 * LicenseService, and LannoTroLicenseResult by the proxy client. Each offers Ok, Fail and
 * ForActivationLimit factories, where only ForActivationLimit sets the limit flag and Ok carries
 * an empty message.
 */
namespace QuareTro.Wpf.Services.Licensing;

public readonly record struct LicenseActivationResult(
    bool Success,
    string Message,
    bool ActivationLimitReached = false)
{
    public static LicenseActivationResult Ok() => new(true, string.Empty);

    public static LicenseActivationResult Fail(string message) => new(false, message);

    /// <summary>
    /// This reads LicenseService's constant, which holds the same text as the client's constant
    /// used by LannoTroLicenseResult.
    /// </summary>
    public static LicenseActivationResult ForActivationLimit() => new(
        false,
        LicenseService.ActivationLimitReachedMessage,
        ActivationLimitReached: true);
}

/// <summary>Outcome of a proxy license call (activate or validate).</summary>
public readonly record struct LannoTroLicenseResult(
    bool Success,
    string? InstanceId,
    string Message,
    bool ActivationLimitReached = false)
{
    public static LannoTroLicenseResult Ok(string instanceId) => new(true, instanceId, string.Empty);

    /// <summary>
    /// A failure never carries an instance id.
    /// </summary>
    public static LannoTroLicenseResult Fail(string message) => new(false, null, message);

    public static LannoTroLicenseResult ForActivationLimit() => new(
        false,
        null,
        LannoTroLicenseClient.ActivationLimitReachedMessage,
        ActivationLimitReached: true);
}
