/*
 * Wraps the player API over a single HttpClient. Each public method checks its arguments and sends
 * a JSON or bearer-authenticated request to an absolute URL built from BaseUrl. It then passes the
 * response to HandleResponseAsync, which deserializes a success body or throws
 * RenriLorApiException. The client either creates and owns an HttpClient with a 30-second timeout
 * and a JSON Accept header, or uses one supplied by the caller and never disposes it. No tokens
 * are stored: each authenticated call takes the access token as an argument.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using RenriLor.ApiClient.Models;

namespace RenriLor.ApiClient;

/// <summary>
/// API client für die RenriLor Player API v1.
/// </summary>
public sealed class RenriLorApiClient : IRenriLorApiClient, IDisposable
{
    public const string DefaultBaseUrl = "https://game-portal.example";
    private readonly HttpClient _httpClient;
    private readonly bool _disposeClient;
    /// <summary>
    /// Case-insensitive reading accepts response properties in any casing, and the camel-case
    /// policy names the anonymous request body properties.
    /// </summary>
    private readonly JsonSerializerOptions _jsonOptions = new()
    {
        PropertyNameCaseInsensitive = true,
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
    };

    public string BaseUrl { get; }

    public RenriLorApiClient(string? baseUrl = null, HttpClient? httpClient = null)
    {
        BaseUrl = (baseUrl ?? DefaultBaseUrl).TrimEnd('/');

        // A supplied client is used as it is: no timeout, base address or default headers are
        // applied to it, and Dispose leaves it open.
        if (httpClient is not null)
        {
            _httpClient = httpClient;
            _disposeClient = false;
            return;
        }

        _httpClient = new HttpClient
        {
            BaseAddress = new Uri(BaseUrl),
            Timeout = TimeSpan.FromSeconds(30),
        };
        _httpClient.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
        _httpClient.DefaultRequestHeaders.UserAgent.ParseAdd("RenriLor-Launcher/1.0");
        _disposeClient = true;
    }

    public async Task<AuthTokenResponse> LoginAsync(string identifier, string password, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(identifier);
        ArgumentException.ThrowIfNullOrWhiteSpace(password);

        // The anonymous object serializes to a body with identifier and password properties.
        var response = await _httpClient.PostAsJsonAsync(BaseUrl + "/api/v1/auth/login", new
        {
            identifier,
            password,
        }, _jsonOptions, cancellationToken).ConfigureAwait(false);

        // A non-success status throws RenriLorApiException instead of returning.
        return await HandleResponseAsync<AuthTokenResponse>(response, cancellationToken).ConfigureAwait(false);
    }

    public async Task<AuthTokenResponse> RefreshTokenAsync(string refreshToken, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(refreshToken);

        var response = await _httpClient.PostAsJsonAsync(BaseUrl + "/api/v1/auth/refresh", new
        {
            refreshToken,
        }, _jsonOptions, cancellationToken).ConfigureAwait(false);

        return await HandleResponseAsync<AuthTokenResponse>(response, cancellationToken).ConfigureAwait(false);
    }

    public async Task LogoutAsync(string accessToken, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(accessToken);

        using var request = new HttpRequestMessage(HttpMethod.Post, BaseUrl + "/api/v1/auth/logout");
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

        var response = await _httpClient.SendAsync(request, cancellationToken).ConfigureAwait(false);
        // A 401 counts as done, so an expired or already revoked token does not make logout throw.
        if (response.IsSuccessStatusCode || response.StatusCode == HttpStatusCode.Unauthorized)
        {
            return;
        }

        // Only non-success statuses reach this call, so it always throws, and the object? type is
        // never deserialized.
        await HandleResponseAsync<object?>(response, cancellationToken).ConfigureAwait(false);
    }

    public async Task<AccountProfile> GetProfileAsync(string accessToken, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(accessToken);

        using var request = new HttpRequestMessage(HttpMethod.Get, BaseUrl + "/api/v1/account/me");
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);

        var response = await _httpClient.SendAsync(request, cancellationToken).ConfigureAwait(false);
        return await HandleResponseAsync<AccountProfile>(response, cancellationToken).ConfigureAwait(false);
    }

    public async Task<GameLaunchResponse> CreateGameLaunchSessionAsync(string accessToken, CancellationToken cancellationToken = default)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(accessToken);

        using var request = new HttpRequestMessage(HttpMethod.Post, BaseUrl + "/api/v1/game/launch");
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
        // Sends an explicit empty JSON object as the POST body.
        request.Content = new StringContent("{}", Encoding.UTF8, "application/json");

        var response = await _httpClient.SendAsync(request, cancellationToken).ConfigureAwait(false);
        return await HandleResponseAsync<GameLaunchResponse>(response, cancellationToken).ConfigureAwait(false);
    }

    public async Task<ServerStatusResponse> GetServerStatusAsync(CancellationToken cancellationToken = default)
    {
        // Unlike the other calls, this one sends no token and uses a path without the v1 prefix.
        var response = await _httpClient.GetAsync(BaseUrl + "/api/servers", cancellationToken).ConfigureAwait(false);
        return await HandleResponseAsync<ServerStatusResponse>(response, cancellationToken).ConfigureAwait(false);
    }

    private async Task<T> HandleResponseAsync<T>(HttpResponseMessage response, CancellationToken cancellationToken)
    {
        if (response.IsSuccessStatusCode)
        {
            // A body of JSON null deserializes to null and is reported as an empty body.
            var result = await response.Content.ReadFromJsonAsync<T>(_jsonOptions, cancellationToken).ConfigureAwait(false);
            if (result is null)
            {
                throw new RenriLorApiException("API returned empty body.", response.StatusCode);
            }
            return result;
        }

        // Error
        string? errorCode = null;
        // This is the fallback message, e.g. "HTTP 503: Service Unavailable". It is kept when the
        // body has no usable message.
        string? errorMessage = $"HTTP {(int)response.StatusCode}: {response.ReasonPhrase}";

        // The bare catch below swallows any failure to read or parse the error body. For example,
        // if message is a string but code is a number, GetString throws after the message is
        // taken, so the exception keeps that message and gets no code.
        try
        {
            var errorJson = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
            if (!string.IsNullOrWhiteSpace(errorJson))
            {
                using var doc = JsonDocument.Parse(errorJson);
                var root = doc.RootElement;
                if (root.TryGetProperty("message", out var message))
                {
                    // A JSON null message keeps the fallback text.
                    errorMessage = message.GetString() ?? errorMessage;
                }
                if (root.TryGetProperty("code", out var code))
                {
                    errorCode = code.GetString();
                }
            }
        }
        catch
        {
            // Ignore JSON parsing errors for error bodies
        }

        // The HTTP status is attached even when the body could not be parsed.
        throw new RenriLorApiException(errorMessage, response.StatusCode, errorCode);
    }

    /// <summary>
    /// Releases the HttpClient only if this instance created it.
    /// </summary>
    public void Dispose()
    {
        if (_disposeClient)
        {
            _httpClient.Dispose();
        }
    }
}
