namespace RenriLor.Protocol;

public enum ExclusiveHandshakeState
{
    Disconnected,
    SentHello,
    ReceivedChallenge,
    SentAuthResponse,
    Accepted,
    Rejected,
    Failed
}
