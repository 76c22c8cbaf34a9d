/*
 * Keeps the Commerce Server base URL in memory and checks candidate URLs. A URL given at
 * construction is trimmed, or becomes null when blank; CommerceApiClient builds every request from
 * GetApiUrl. ValidateConnectionAsync only probes and stores nothing, while SetApiUrlAsync stores
 * any absolute URL without probing it or checking its scheme.
 */
namespace MelnoLia.Commerce.Admin.Services;

/// <summary>
/// Holds the Commerce Server URL for the running app. The host registers it as a singleton, so a
/// URL saved on the setup page survives the page reload that follows the save.
/// </summary>
public class CommerceConfigurationService
{
    private readonly IHttpClientFactory _httpClientFactory;
    private string? _apiUrl;

    public CommerceConfigurationService(IHttpClientFactory httpClientFactory, string? initialApiUrl = null)
    {
        _httpClientFactory = httpClientFactory;
        _apiUrl = string.IsNullOrWhiteSpace(initialApiUrl) ? null : initialApiUrl.Trim();
    }

    public bool IsConfigured() => !string.IsNullOrEmpty(_apiUrl);

    public string? GetApiUrl() => _apiUrl;

    /// <summary>
    /// Probes the server's health endpoint without saving anything.
    /// </summary>
    public async Task<(bool IsValid, string? Error)> ValidateConnectionAsync(string apiUrl)
    {
        if (string.IsNullOrWhiteSpace(apiUrl))
            return (false, "Please enter the Commerce API URL");
        if (!Uri.TryCreate(apiUrl.Trim(), UriKind.Absolute, out var baseUri)
            || (baseUri.Scheme != Uri.UriSchemeHttp && baseUri.Scheme != Uri.UriSchemeHttps))
            return (false, "The URL must be an absolute http or https address");

        try
        {
            using var http = _httpClientFactory.CreateClient();
            // When the 10-second timeout expires, the call throws TaskCanceledException, which is
            // caught below.
            http.Timeout = TimeSpan.FromSeconds(10);
            using var response = await http.GetAsync(new Uri(WithTrailingSlash(baseUri), "api/health"));
            return response.IsSuccessStatusCode
                ? (true, null)
                : (false, $"The server answered {(int)response.StatusCode} {response.ReasonPhrase}");
        }
        catch (Exception ex) when (ex is HttpRequestException or TaskCanceledException)
        {
            return (false, $"Could not reach the Commerce Server: {ex.Message}");
        }
    }

    public Task<(bool Success, string? Error)> SetApiUrlAsync(string apiUrl)
    {
        if (string.IsNullOrWhiteSpace(apiUrl) || !Uri.TryCreate(apiUrl.Trim(), UriKind.Absolute, out _))
            return Task.FromResult<(bool, string?)>((false, "The URL is not valid"));
        _apiUrl = apiUrl.Trim();
        return Task.FromResult<(bool, string?)>((true, null));
    }

    /// <summary>
    /// Both the health probe and CommerceApiClient.BuildUri rely on this to resolve relative paths
    /// under the base path.
    /// </summary>
    internal static Uri WithTrailingSlash(Uri uri) =>
        uri.AbsoluteUri.EndsWith('/') ? uri : new Uri(uri.AbsoluteUri + "/");
}
