/*
 * Wire records for the handshake in the order HELLO, CHALLENGE, AUTH response, then ACCEPT or
 * REJECT, each serialized to JSON under the camelCase names given by its attributes.
 */
using System;
using System.Text.Json.Serialization;

namespace RenriLor.Protocol;

public sealed record RenriLorHelloPacket(
    [property: JsonPropertyName("protocol")] int Protocol,
    [property: JsonPropertyName("clientRevision")] int ClientRevision,
    [property: JsonPropertyName("launchSessionId")] string LaunchSessionId,
    [property: JsonPropertyName("clientNonce")] string ClientNonce);

public sealed record RenriLorChallengePacket(
    [property: JsonPropertyName("serverNonce")] string ServerNonce,
    [property: JsonPropertyName("sessionChallenge")] string SessionChallenge,
    [property: JsonPropertyName("serverTime")] DateTimeOffset ServerTime);

/// <summary>
/// ClientDigest is derived from the session token, both nonces and the session challenge, so no
/// token field is needed here.
/// </summary>
public sealed record RenriLorAuthResponsePacket(
    [property: JsonPropertyName("launchSessionId")] string LaunchSessionId,
    [property: JsonPropertyName("clientDigest")] string ClientDigest);

/// <summary>
/// Carries no fields, so it serializes as an empty JSON object.
/// </summary>
public sealed record RenriLorAcceptPacket();

public sealed record RenriLorRejectPacket(
    [property: JsonPropertyName("errorCode")] string ErrorCode,
    [property: JsonPropertyName("reason")] string Reason);
