using Microsoft.AspNetCore.Builder;
using RenriLor.PortalStub;

namespace RenriLor.Tests;

/// <summary>
/// The portal stand-in started in-process on a free loopback port; settings are extra
/// command-line overrides such as "--Portal:Server:Maintenance=true".
/// </summary>
public sealed class PortalStub : IAsyncDisposable
{
    public const string Username = "tester";
    public const string Password = "tester-password";

    private readonly WebApplication app;

    private PortalStub(WebApplication app) => this.app = app;

    public string BaseUrl => app.Urls.First();

    public static async Task<PortalStub> StartAsync(params string[] settings)
    {
        var app = PortalStubApp.Create(["--urls", "http://127.0.0.1:0", .. settings]);
        await app.StartAsync();
        return new PortalStub(app);
    }

    public Task StopAsync() => app.StopAsync();

    public async ValueTask DisposeAsync() => await app.DisposeAsync();
}
