using RenriLor.Protocol;

namespace RenriLor.Tests;

public class ExclusiveClientSessionTests
{
    private static LaunchSessionDto Session(string token) =>
        new("sess-1", token, 7, 1024, 176, 3, 2, "127.0.0.1", 29000, DateTimeOffset.UtcNow.AddMinutes(1));

    private static readonly RenriLorChallengePacket Challenge = new("SERVERNONCE", "CHALLENGE", DateTimeOffset.UtcNow);

    [Fact]
    public void Handshake_SendsSessionInHello_DigestDependsOnToken_AndAcceptEnds()
    {
        var client = new ExclusiveClientSession(Session("token-a"), "CLIENTNONCE");

        var hello = client.CreateHelloPacket();
        Assert.Equal(new RenriLorHelloPacket(3, 176, "sess-1", "CLIENTNONCE"), hello);

        var auth = client.ProcessChallenge(Challenge);
        Assert.Equal("sess-1", auth.LaunchSessionId);
        Assert.Matches("^[0-9A-F]{64}$", auth.ClientDigest);

        var other = new ExclusiveClientSession(Session("token-b"), "CLIENTNONCE");
        other.CreateHelloPacket();
        Assert.NotEqual(auth.ClientDigest, other.ProcessChallenge(Challenge).ClientDigest);

        client.ProcessAccept(new RenriLorAcceptPacket());
        Assert.Equal(ExclusiveHandshakeState.Accepted, client.State);
    }

    [Fact]
    public void StepsOutOfOrder_Throw()
    {
        var client = new ExclusiveClientSession(Session("t"));
        Assert.Throws<InvalidOperationException>(() => client.ProcessChallenge(Challenge));
        Assert.Throws<InvalidOperationException>(() => client.ProcessAccept(new RenriLorAcceptPacket()));
        client.CreateHelloPacket();
        Assert.Throws<InvalidOperationException>(() => client.CreateHelloPacket());
    }

    [Fact]
    public void Reject_GivesRejectedAndLastError()
    {
        var client = new ExclusiveClientSession(Session("t"));
        client.CreateHelloPacket();
        client.ProcessChallenge(Challenge);

        client.ProcessReject(new RenriLorRejectPacket("BAD_DIGEST", "digest mismatch"));

        Assert.Equal(ExclusiveHandshakeState.Rejected, client.State);
        Assert.Equal("BAD_DIGEST: digest mismatch", client.LastError);
    }
}
