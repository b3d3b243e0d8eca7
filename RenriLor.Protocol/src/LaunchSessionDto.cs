using System.Text.Json.Serialization;

namespace RenriLor.Protocol;

/// <summary>
/// A game launch session as the API issues it; it crosses the helper's pipe inside
/// BootstrapLaunchRequest, so the JSON names are fixed by the attributes.
/// </summary>
public sealed record LaunchSessionDto(
    [property: JsonPropertyName("launchSessionId")] string LaunchSessionId,
    [property: JsonPropertyName("token")] string Token,
    [property: JsonPropertyName("accountId")] int AccountId,
    [property: JsonPropertyName("pwUserId")] int PwUserId,
    [property: JsonPropertyName("clientRevision")] int ClientRevision,
    [property: JsonPropertyName("renriLorProtocol")] int RenriLorProtocol,
    [property: JsonPropertyName("authProtocol")] int AuthProtocol,
    [property: JsonPropertyName("serverHost")] string ServerHost,
    [property: JsonPropertyName("serverPort")] int ServerPort,
    [property: JsonPropertyName("expiresAt")] DateTimeOffset ExpiresAt);
