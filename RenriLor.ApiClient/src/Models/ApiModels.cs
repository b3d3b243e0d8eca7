/*
 * Defines the JSON response shapes of the player API, each field mapped by an explicit
 * JsonPropertyName so deserialization does not depend on the serializer's naming policy.
 * AuthTokenResponse carries the tokens returned by login and refresh, AccountProfile describes the
 * signed-in account, and GameLaunchResponse holds a launch session, which ToDto turns into the
 * protocol layer's LaunchSessionDto.
 */
using System.Text.Json.Serialization;

namespace RenriLor.ApiClient.Models;

/// <summary>
/// ExpiresIn and RefreshExpiresIn are plain integer counts as sent by the server; no unit
/// conversion is applied here.
/// </summary>
public sealed record AuthTokenResponse(
    [property: JsonPropertyName("accessToken")] string AccessToken,
    [property: JsonPropertyName("refreshToken")] string RefreshToken,
    [property: JsonPropertyName("tokenType")] string TokenType,
    [property: JsonPropertyName("expiresIn")] int ExpiresIn,
    [property: JsonPropertyName("refreshExpiresIn")] int RefreshExpiresIn);

/// <summary>
/// PwUserId is nullable here, unlike in GameLaunchResponse, so a missing or null value in the
/// profile JSON deserializes to null instead of failing.
/// </summary>
public sealed record AccountProfile(
    [property: JsonPropertyName("id")] int Id,
    [property: JsonPropertyName("username")] string Username,
    [property: JsonPropertyName("email")] string Email,
    [property: JsonPropertyName("displayName")] string DisplayName,
    [property: JsonPropertyName("accountStatus")] string AccountStatus,
    [property: JsonPropertyName("pwUserId")] int? PwUserId);

/// <summary>
/// ExpiresAt arrives as text, and ToDto parses it with DateTimeOffset.TryParse. If parsing fails,
/// for example on null or "soon", the expiry becomes the current UTC time plus 45 seconds, counted
/// from the moment of conversion.
/// </summary>
public sealed record GameLaunchResponse(
    [property: JsonPropertyName("launchSessionId")] string LaunchSessionId,
    [property: JsonPropertyName("token")] string Token,
    [property: JsonPropertyName("accountId")] int AccountId,
    [property: JsonPropertyName("pwUserId")] int PwUserId,
    [property: JsonPropertyName("clientRevision")] int ClientRevision,
    [property: JsonPropertyName("renriLorProtocol")] int RenriLorProtocol,
    [property: JsonPropertyName("authProtocol")] int AuthProtocol,
    [property: JsonPropertyName("serverHost")] string ServerHost,
    [property: JsonPropertyName("serverPort")] int ServerPort,
    [property: JsonPropertyName("expiresAt")] string ExpiresAt)
{
    /// <summary>
    /// Converts this API response to a RenriLor.Protocol LaunchSessionDto for the protocol client.
    /// </summary>
    public RenriLor.Protocol.LaunchSessionDto ToDto() => new(
        LaunchSessionId,
        Token,
        AccountId,
        PwUserId,
        ClientRevision,
        RenriLorProtocol,
        AuthProtocol,
        ServerHost,
        ServerPort,
        DateTimeOffset.TryParse(ExpiresAt, out var expiresAt) ? expiresAt : DateTimeOffset.UtcNow.AddSeconds(45));
}
