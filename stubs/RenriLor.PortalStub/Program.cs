// Stand-in for the game's web API (the player portal), so that RenriLor.ApiClient and the launcher
// run here. It serves only the routes the client calls, for one account and one server entry taken
// from appsettings.json (each value can be overridden on the command line, e.g.
// --Portal:Server:Maintenance=true). Tokens live in memory until the process ends.
using System.Collections.Concurrent;
using System.Security.Cryptography;

RenriLor.PortalStub.PortalStubApp.Create(args).Run();

namespace RenriLor.PortalStub
{
    public static class PortalStubApp
    {
        public static WebApplication Create(string[] args)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = AppContext.BaseDirectory });
            var app = builder.Build();
            var config = app.Configuration;
            var accessTokens = new ConcurrentDictionary<string, bool>();
            var refreshTokens = new ConcurrentDictionary<string, bool>();

            // Only loopback addresses are bound, whatever --urls names.
            foreach (var url in config["Urls"]?.Split(';') ?? [])
            {
                var host = new Uri(url.Replace("*", "any").Replace("+", "any")).Host;
                if (host != "localhost" && !(System.Net.IPAddress.TryParse(host.Trim('[', ']'), out var ip) && System.Net.IPAddress.IsLoopback(ip)))
                {
                    throw new InvalidOperationException($"The portal stand-in binds to loopback only, not {url}.");
                }
            }

            IResult Error(string message, string code) =>
                Results.Json(new { message, code }, statusCode: StatusCodes.Status401Unauthorized);

            IResult IssueTokens()
            {
                var access = NewToken();
                var refresh = NewToken();
                accessTokens[access] = true;
                refreshTokens[refresh] = true;
                return Results.Json(new { accessToken = access, refreshToken = refresh, tokenType = "Bearer", expiresIn = 900, refreshExpiresIn = 2592000 });
            }

            string? Bearer(HttpRequest request)
            {
                var header = request.Headers.Authorization.ToString();
                var token = header.StartsWith("Bearer ", StringComparison.Ordinal) ? header["Bearer ".Length..] : null;
                return token is not null && accessTokens.ContainsKey(token) ? token : null;
            }

            app.MapPost("/api/v1/auth/login", (LoginBody body) =>
            {
                var identifier = body.Identifier ?? string.Empty;
                var known = string.Equals(identifier, config["Portal:Account:Username"], StringComparison.OrdinalIgnoreCase)
                    || string.Equals(identifier, config["Portal:Account:Email"], StringComparison.OrdinalIgnoreCase);
                return known && body.Password == config["Portal:Account:Password"]
                    ? IssueTokens()
                    : Error("Invalid username or password.", "INVALID_CREDENTIALS");
            });

            app.MapPost("/api/v1/auth/refresh", (RefreshBody body) =>
                body.RefreshToken is not null && refreshTokens.TryRemove(body.RefreshToken, out _)
                    ? IssueTokens()
                    : Error("The refresh token is invalid or expired.", "INVALID_REFRESH_TOKEN"));

            app.MapPost("/api/v1/auth/logout", (HttpRequest request) =>
                Bearer(request) is { } token && accessTokens.TryRemove(token, out _)
                    ? Results.NoContent()
                    : Error("Not signed in.", "UNAUTHORIZED"));

            app.MapGet("/api/v1/account/me", (HttpRequest request) =>
                Bearer(request) is null
                    ? Error("Not signed in.", "UNAUTHORIZED")
                    : Results.Json(new
                    {
                        id = config.GetValue<int>("Portal:Account:Id"),
                        username = config["Portal:Account:Username"],
                        email = config["Portal:Account:Email"],
                        displayName = config["Portal:Account:DisplayName"],
                        accountStatus = "active",
                        pwUserId = config.GetValue<int>("Portal:Account:PwUserId"),
                    }));

            app.MapPost("/api/v1/game/launch", (HttpRequest request) =>
                Bearer(request) is null
                    ? Error("Not signed in.", "UNAUTHORIZED")
                    : Results.Json(new
                    {
                        launchSessionId = Guid.NewGuid().ToString("D"),
                        token = NewToken(),
                        accountId = config.GetValue<int>("Portal:Account:Id"),
                        pwUserId = config.GetValue<int>("Portal:Account:PwUserId"),
                        clientRevision = config.GetValue<int>("Portal:Launch:ClientRevision"),
                        renriLorProtocol = config.GetValue<int>("Portal:Launch:RenriLorProtocol"),
                        authProtocol = config.GetValue<int>("Portal:Launch:AuthProtocol"),
                        serverHost = config["Portal:Launch:ServerHost"],
                        serverPort = config.GetValue<int>("Portal:Launch:ServerPort"),
                        expiresAt = DateTimeOffset.UtcNow.AddSeconds(config.GetValue<int>("Portal:Launch:ExpiresInSeconds")).ToString("O"),
                    }));

            app.MapGet("/api/servers", () => Results.Json(new
            {
                timestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                servers = new Dictionary<string, object>
                {
                    ["renrilor"] = new
                    {
                        id = "renrilor",
                        name = config["Portal:Server:Name"],
                        tagline = config["Portal:Server:Tagline"],
                        maintenance = config.GetValue<bool>("Portal:Server:Maintenance"),
                        maintenanceMessage = config["Portal:Server:MaintenanceMessage"] ?? string.Empty,
                        rates = config.GetSection("Portal:Server:Rates").GetChildren().ToDictionary(r => r.Key, r => r.Value),
                    },
                },
            }));

            return app;
        }

        private static string NewToken() => Convert.ToHexString(RandomNumberGenerator.GetBytes(32));

        private sealed record LoginBody(string? Identifier, string? Password);

        private sealed record RefreshBody(string? RefreshToken);
    }
}
