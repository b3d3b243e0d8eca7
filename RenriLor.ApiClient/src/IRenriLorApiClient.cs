/*
 * Declares the asynchronous calls a client makes against a service at BaseUrl: login with an
 * identifier and password, token refresh, logout, profile lookup, launch session creation and
 * status lookup. Callers pass tokens in with each call, since the interface keeps no token state.
 */
using RenriLor.ApiClient.Models;

namespace RenriLor.ApiClient;

public interface IRenriLorApiClient
{
    string BaseUrl { get; }

    Task<AuthTokenResponse>        LoginAsync(string identifier, string password, CancellationToken cancellationToken = default);
    Task<AuthTokenResponse>        RefreshTokenAsync(string refreshToken,           CancellationToken cancellationToken = default);
    Task                           LogoutAsync(string accessToken,                  CancellationToken cancellationToken = default);
    Task<AccountProfile>           GetProfileAsync(string accessToken,              CancellationToken cancellationToken = default);
    Task<GameLaunchResponse>       CreateGameLaunchSessionAsync(string accessToken, CancellationToken cancellationToken = default);
    /// <summary>
    /// Only this call takes no token, so it can be made before login.
    /// </summary>
    Task<ServerStatusResponse>     GetServerStatusAsync(CancellationToken cancellationToken = default);
}
