/*
 * Drives the API client against an in-process portal stub, with a fresh stub for each test,
 * covering sign-in through sign-out, launch sessions and their DTO, server status, and error
 * mapping; command-line overrides passed to the stub are read back through the client's results.
 */
using System.Net;
using RenriLor.ApiClient;
using RenriLor.ApiClient.Models;

namespace RenriLor.Tests;

public class RenriLorApiClientTests
{
    [Fact]
    public async Task SignIn_Profile_Refresh_SignOut()
    {
        await using var stub = await PortalStub.StartAsync();
        using var client = new RenriLorApiClient(stub.BaseUrl);

        // An email-style identifier is accepted for the stub user, whose profile username is
        // checked next.
        var tokens = await client.LoginAsync("tester@example.com", PortalStub.Password);
        Assert.Equal("tester", (await client.GetProfileAsync(tokens.AccessToken)).Username);

        var refreshed = await client.RefreshTokenAsync(tokens.RefreshToken);
        // A refresh must issue a different access token, and that new token must still authorise
        // profile reads.
        Assert.NotEqual(tokens.AccessToken, refreshed.AccessToken);
        var profile = await client.GetProfileAsync(refreshed.AccessToken);
        Assert.Equal((1, "Tester", 1024), (profile.Id, profile.DisplayName, profile.PwUserId));

        await client.LogoutAsync(refreshed.AccessToken);
        // After logout the refreshed token is rejected, which surfaces as a RenriLorApiException
        // carrying 401.
        var error = await Assert.ThrowsAsync<RenriLorApiException>(() => client.GetProfileAsync(refreshed.AccessToken));
        Assert.Equal(HttpStatusCode.Unauthorized, error.StatusCode);
    }

    [Fact]
    public async Task LaunchSession_AndItsDto()
    {
        await using var stub = await PortalStub.StartAsync("--Portal:Launch:ServerPort=29123");
        using var client = new RenriLorApiClient(stub.BaseUrl);
        var tokens = await client.LoginAsync(PortalStub.Username, PortalStub.Password);

        var launch = await client.CreateGameLaunchSessionAsync(tokens.AccessToken);
        var dto = launch.ToDto();

        Assert.Equal(launch.LaunchSessionId, dto.LaunchSessionId);
        Assert.Equal(launch.Token, dto.Token);
        // The server port 29123 comes from the override passed when the stub was started.
        Assert.Equal((1, 1024, 176, "127.0.0.1", 29123), (dto.AccountId, dto.PwUserId, dto.ClientRevision, dto.ServerHost, dto.ServerPort));
        // The DTO holds ExpiresAt parsed from the launch's string form, and that time must lie in
        // the future.
        Assert.Equal(DateTimeOffset.Parse(launch.ExpiresAt), dto.ExpiresAt);
        Assert.True(dto.ExpiresAt > DateTimeOffset.UtcNow);
    }

    [Fact]
    public async Task ServerStatus()
    {
        await using var stub = await PortalStub.StartAsync("--Portal:Server:Maintenance=true");
        using var client = new RenriLorApiClient(stub.BaseUrl);

        var server = (await client.GetServerStatusAsync()).Servers["renrilor"];

        // Maintenance reads true only because of the override given at startup.
        Assert.Equal(("RenriLor", "PW Core 1.7.6", true), (server.Name, server.Tagline, server.Maintenance));
        Assert.Equal("2x", server.Rates["exp"]);
    }

    [Fact]
    public async Task Errors_CarryServerMessageAndCode_BlankIdentifierSendsNothing()
    {
        await using var stub = await PortalStub.StartAsync();
        using var client = new RenriLorApiClient(stub.BaseUrl);

        var error = await Assert.ThrowsAsync<RenriLorApiException>(() => client.LoginAsync(PortalStub.Username, "wrong"));
        Assert.Equal(("Invalid username or password.", "INVALID_CREDENTIALS", HttpStatusCode.Unauthorized), (error.Message, error.ErrorCode, error.StatusCode));

        // With the portal stopped, no request can succeed, so getting an ArgumentException for a
        // whitespace identifier shows the client rejects it before sending anything.
        await stub.StopAsync();
        await Assert.ThrowsAsync<ArgumentException>(() => client.LoginAsync(" ", PortalStub.Password));
    }
}
