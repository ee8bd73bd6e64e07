/*
 * Sends license keys to a remote proxy as JSON and turns the replies into LannoTroLicenseResult
 * values. ActivateAsync and ValidateAsync each build a small string dictionary, send it through
 * PostJsonAsync, and hand the parsed reply to MapResponse. PostJsonAsync turns timeouts, network
 * errors, empty bodies and malformed JSON into null, which MapResponse reports as a connection
 * failure. One HttpClient per instance is reused for every call.
 */
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace QuareTro.Wpf.Services.Licensing;

/// <summary>
/// Activates via the license proxy.
/// Uses <c>activate.php</c> and <c>validate.php</c>.
/// </summary>
public sealed class LannoTroLicenseClient
{
    private static readonly Uri ActivateUri = new("https://www.vendor.example/api/license/activate.php");
    private static readonly Uri ValidateUri = new("https://www.vendor.example/api/license/validate.php");

    /// <summary>
    /// The request dictionary keys are written exactly as given. The reply names come from the
    /// JsonPropertyName attributes on ProxyResponse and are matched regardless of case.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions =
        new() { PropertyNameCaseInsensitive = true };

    /// <summary>
    /// Friendly copy for the activation-limit UI hint.
    /// </summary>
    public const string ActivationLimitReachedMessage =
        "Activation limit reached. Deactivate an old device in your Creem customer portal, or email sales@vendor.example.";

    private readonly HttpClient _http;

    public LannoTroLicenseClient()
    {
        // The 25-second timeout surfaces as TaskCanceledException, which PostJsonAsync catches and
        // reports as a null reply.
        _http = new HttpClient { Timeout = TimeSpan.FromSeconds(25) };
        _http.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue("application/json"));
        _http.DefaultRequestHeaders.UserAgent.ParseAdd("QuareTro/1.0 (LannoTro License Client)");
    }

    /// <summary>Activates a license on this device.</summary>
    public async Task<LannoTroLicenseResult> ActivateAsync(
        string licenseKey,
        string instanceName,
        CancellationToken cancellationToken = default)
    {
        // Both values are trimmed before sending. A null key or name throws here, before any
        // request is made.
        var body = new Dictionary<string, string>
        {
            ["key"] = licenseKey.Trim(),
            ["instance_name"] = instanceName.Trim()
        };

        var response = await PostJsonAsync(ActivateUri, body, cancellationToken);
        // With requireInstanceId set, an ok reply that carries no instance_id is reported as a
        // failure instead of a success.
        return MapResponse(response, requireInstanceId: true);
    }

    /// <summary>Validates an existing key and stored instance id.</summary>
    public async Task<LannoTroLicenseResult> ValidateAsync(
        string licenseKey,
        string instanceId,
        CancellationToken cancellationToken = default)
    {
        var body = new Dictionary<string, string>
        {
            ["key"] = licenseKey.Trim(),
            ["instance_id"] = instanceId.Trim()
        };

        var response = await PostJsonAsync(ValidateUri, body, cancellationToken);
        // The caller's id is the fallback, so an ok reply that omits instance_id still succeeds
        // with the id as passed in, untrimmed.
        return MapResponse(response, requireInstanceId: false, fallbackInstanceId: instanceId);
    }

    /// <summary>
    /// Checks run in a fixed order: a null reply gives the connection message, then the limit flag,
    /// then ok, then the server's message, then a generic activation message.
    /// </summary>
    private static LannoTroLicenseResult MapResponse(
        ProxyResponse? response,
        bool requireInstanceId,
        string? fallbackInstanceId = null)
    {
        if (response is null)
        {
            return LannoTroLicenseResult.Fail(
                "Could not reach the license server. Check your internet connection and try again.");
        }

        // This runs before the Ok check, so a reply with both activation_limit_reached and ok set
        // to true is reported as the limit case.
        if (response.ActivationLimitReached == true)
            return LannoTroLicenseResult.ForActivationLimit();

        if (response.Ok == true)
        {
            var instanceId = response.InstanceId ?? fallbackInstanceId;
            if (requireInstanceId && string.IsNullOrWhiteSpace(instanceId))
                return LannoTroLicenseResult.Fail("Activation succeeded but no instance id was returned. Contact sales@vendor.example.");

            // The id is null only when both the reply and the fallback lack one. That can happen
            // only on validation, which then returns success with an empty id.
            return LannoTroLicenseResult.Ok(instanceId ?? string.Empty);
        }

        // Replies whose ok is false or missing both land here.
        if (!string.IsNullOrWhiteSpace(response.Message))
            return LannoTroLicenseResult.Fail(response.Message!.Trim());

        return LannoTroLicenseResult.Fail(
            "Could not activate this license key. Check for typos or use the key from your purchase email.");
    }

    private async Task<ProxyResponse?> PostJsonAsync(
        Uri uri,
        Dictionary<string, string> payload,
        CancellationToken cancellationToken)
    {
        try
        {
            var json = JsonSerializer.Serialize(payload, JsonOptions);
            using var content = new StringContent(json, Encoding.UTF8, "application/json");
            // The status code is not checked. An error status whose body is JSON with a message
            // still maps to that message.
            using var httpResponse = await _http.PostAsync(uri, content, cancellationToken);
            var responseText = await httpResponse.Content.ReadAsStringAsync(cancellationToken);
            if (string.IsNullOrWhiteSpace(responseText))
                return null;

            // A body that is the JSON literal null deserializes to null and is treated like an
            // unreachable server.
            return JsonSerializer.Deserialize<ProxyResponse>(responseText, JsonOptions);
        }
        catch (TaskCanceledException)
        {
            return null;
        }
        catch (HttpRequestException)
        {
            return null;
        }
        catch (JsonException)
        {
            return null;
        }
    }

    /// <summary>
    /// Every field is nullable, so keys missing from the reply read as null. MapResponse does not
    /// read Status.
    /// </summary>
    private sealed class ProxyResponse
    {
        [JsonPropertyName("ok")]
        public bool? Ok { get; set; }

        [JsonPropertyName("message")]
        public string? Message { get; set; }

        [JsonPropertyName("instance_id")]
        public string? InstanceId { get; set; }

        [JsonPropertyName("activation_limit_reached")]
        public bool? ActivationLimitReached { get; set; }

        [JsonPropertyName("status")]
        public string? Status { get; set; }
    }
}
