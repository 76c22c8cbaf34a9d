using System.Net;
using System.Text.Json;
using MelnoLia.Commerce.Admin.Models;

namespace MelnoLia.Commerce.Admin.Services;

/// <summary>
/// Typed client of the Commerce Server at the URL saved on the setup page. Paths are relative
/// with no leading slash. List loads throw on failure; calls that pages make without a try/catch
/// answer null or false instead. With no URL saved every call fails at once.
/// </summary>
public partial class CommerceApiClient
{
    internal static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

    private readonly HttpClient _http;
    private readonly CommerceConfigurationService _config;

    public CommerceApiClient(HttpClient http, CommerceConfigurationService config)
    {
        _http = http;
        _config = config;
    }

    public Task<AnalyticsSummary?> GetAnalyticsSummaryAsync() => TryGetAsync<AnalyticsSummary>("api/analytics/summary");

    private Uri BuildUri(string path)
    {
        var apiUrl = _config.GetApiUrl();
        if (string.IsNullOrEmpty(apiUrl))
            throw new InvalidOperationException("The Commerce API URL is not configured");
        return new Uri(CommerceConfigurationService.WithTrailingSlash(new Uri(apiUrl)), path);
    }

    private async Task<HttpResponseMessage> SendRawAsync(HttpMethod method, string path, object? body)
    {
        using var request = new HttpRequestMessage(method, BuildUri(path));
        if (body != null)
            request.Content = JsonContent.Create(body, body.GetType(), options: JsonOptions);
        return await _http.SendAsync(request);
    }

    /// <summary>Sends and reads the body; throws with the server's message on a non-2xx.</summary>
    private async Task<T?> SendAsync<T>(HttpMethod method, string path, object? body = null)
    {
        using var response = await SendRawAsync(method, path, body);
        await EnsureSuccessAsync(response);
        return await response.Content.ReadFromJsonAsync<T>(JsonOptions);
    }

    /// <summary>A list load: throws on failure and never answers null.</summary>
    private async Task<List<T>> GetListAsync<T>(string path) =>
        await SendAsync<List<T>>(HttpMethod.Get, path) ?? new List<T>();

    /// <summary>A single item: null when the server answers 404; throws otherwise.</summary>
    private async Task<T?> GetOrNullAsync<T>(string path) where T : class
    {
        try
        {
            return await SendAsync<T>(HttpMethod.Get, path);
        }
        catch (HttpRequestException ex) when (ex.StatusCode == HttpStatusCode.NotFound)
        {
            return null;
        }
    }

    private Task<T?> TryGetAsync<T>(string path) where T : class => TrySendAsync<T>(HttpMethod.Get, path);

    /// <summary>Never throws: null on any failure.</summary>
    private async Task<T?> TrySendAsync<T>(HttpMethod method, string path, object? body = null) where T : class
    {
        try
        {
            return await SendAsync<T>(method, path, body);
        }
        catch (Exception)
        {
            return null;
        }
    }

    /// <summary>Never throws: true only on a 2xx answer.</summary>
    private async Task<bool> TrySendOkAsync(HttpMethod method, string path, object? body = null)
    {
        try
        {
            using var response = await SendRawAsync(method, path, body);
            return response.IsSuccessStatusCode;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Throws on a non-2xx answer with the server's error text: the "error" or "message" field of
    /// a JSON body, else the body or status.
    /// </summary>
    private static async Task EnsureSuccessAsync(HttpResponseMessage response)
    {
        if (!response.IsSuccessStatusCode)
            throw new HttpRequestException(await ReadErrorAsync(response), null, response.StatusCode);
    }

    private static async Task<string> ReadErrorAsync(HttpResponseMessage response)
    {
        var text = await response.Content.ReadAsStringAsync();
        try
        {
            using var doc = JsonDocument.Parse(text);
            if (doc.RootElement.ValueKind == JsonValueKind.Object)
            {
                foreach (var name in new[] { "error", "message", "title", "detail" })
                    if (doc.RootElement.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.String)
                        return value.GetString()!;
            }
        }
        catch (JsonException)
        {
        }
        return string.IsNullOrWhiteSpace(text) ? $"{(int)response.StatusCode} {response.ReasonPhrase}" : text;
    }
}
