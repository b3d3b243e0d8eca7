/*
 * Client side of a challenge-response handshake, driven as a one-way state machine:
 * CreateHelloPacket, then ProcessChallenge, then ProcessAccept, each throwing unless the previous
 * step ran. The session token never leaves the object; it is only combined with both nonces and
 * the server's challenge into a digest. ProcessReject and Fail are allowed in any state and record
 * LastError.
 */
using System;
using System.Security.Cryptography;

namespace RenriLor.Protocol;

public sealed class ExclusiveClientSession
{
    private readonly LaunchSessionDto _session;
    private readonly string _clientNonce;
    private string? _serverNonce;
    private string? _sessionChallenge;

    public ExclusiveClientSession(LaunchSessionDto session, string? clientNonce = null)
    {
        _session = session ?? throw new ArgumentNullException(nameof(session));
        // A supplied nonce is used unchanged; otherwise GenerateNonce turns 16 random bytes into
        // 32 uppercase hex characters.
        _clientNonce = clientNonce ?? GenerateNonce();
        State = ExclusiveHandshakeState.Disconnected;
    }

    public ExclusiveHandshakeState State { get; private set; }
    public RenriLorAcceptPacket? AcceptPacket { get; private set; }
    public RenriLorRejectPacket? RejectPacket { get; private set; }
    public string? LastError { get; private set; }

    public RenriLorHelloPacket CreateHelloPacket()
    {
        // Only valid from Disconnected, and nothing resets the state, so each instance sends at
        // most one HELLO.
        if (State != ExclusiveHandshakeState.Disconnected)
            throw new InvalidOperationException($"Cannot create HELLO in state: {State}");

        State = ExclusiveHandshakeState.SentHello;

        return new RenriLorHelloPacket(
            _session.RenriLorProtocol,
            _session.ClientRevision,
            _session.LaunchSessionId,
            _clientNonce);
    }

    public RenriLorAuthResponsePacket ProcessChallenge(RenriLorChallengePacket challenge)
    {
        ArgumentNullException.ThrowIfNull(challenge);

        if (State != ExclusiveHandshakeState.SentHello)
            throw new InvalidOperationException($"Cannot process CHALLENGE in state: {State}");

        _serverNonce = challenge.ServerNonce;
        _sessionChallenge = challenge.SessionChallenge;
        State = ExclusiveHandshakeState.ReceivedChallenge;

        // If the digest computation throws, State is left at ReceivedChallenge, so a retried
        // ProcessChallenge or a later ProcessAccept throws.
        var digest = ExclusiveProtocolFraming.ComputeClientDigest(
            _session.Token,
            _clientNonce,
            _serverNonce,
            _sessionChallenge);

        State = ExclusiveHandshakeState.SentAuthResponse;

        return new RenriLorAuthResponsePacket(_session.LaunchSessionId, digest);
    }

    public void ProcessAccept(RenriLorAcceptPacket accept)
    {
        ArgumentNullException.ThrowIfNull(accept);

        if (State != ExclusiveHandshakeState.SentAuthResponse)
            throw new InvalidOperationException($"Cannot process ACCEPT in state: {State}");

        AcceptPacket = accept;
        State = ExclusiveHandshakeState.Accepted;
    }

    /// <summary>
    /// No state check: a reject is taken at any step, even after Accepted, and overwrites LastError
    /// as "code: reason".
    /// </summary>
    public void ProcessReject(RenriLorRejectPacket reject)
    {
        ArgumentNullException.ThrowIfNull(reject);

        RejectPacket = reject;
        LastError = $"{reject.ErrorCode}: {reject.Reason}";
        State = ExclusiveHandshakeState.Rejected;
    }

    public void Fail(string errorMessage)
    {
        LastError = errorMessage;
        State = ExclusiveHandshakeState.Failed;
    }

    private static string GenerateNonce()
    {
        return Convert.ToHexString(RandomNumberGenerator.GetBytes(16));
    }
}
