using System.Text.Json;
using RenriLor.ApiClient;
using RenriLor.Protocol;
using RenriLor.Security;
using RenriLor.Shared;
using TelteDor.Services;
using TelteDor.ViewModels;

namespace RenriLor.Tests;

[CollectionDefinition(nameof(ProcessEnvironment), DisableParallelization = true)]
public sealed class ProcessEnvironment
{
}

/// <summary>
/// Play end to end: the view model as the program builds it, the built helper, a temporary copy of
/// the client stand-in in stubs/client, and the web API stand-in.
/// </summary>
[Collection(nameof(ProcessEnvironment))]
public class PlayTests : IAsyncLifetime
{
    private static readonly string[] Variables = ["RENRILOR_CLIENT_ROOT", "RENRILOR_LOG_ROOT", "RENRILOR_BOOTSTRAP_EXE", "ELEMENTCLIENT_EXIT_CODE"];

    private readonly string root = Path.Combine(Path.GetTempPath(), $"renrilor-play-{Guid.NewGuid():N}");
    private PortalStub stub = null!;

    private string ClientRoot => Path.Combine(root, "client");
    private string GameExe => Path.Combine(ClientRoot, "element", "elementclient.exe");
    private string LogText => File.ReadAllText(Path.Combine(root, "logs", "game-launch.log"));

    public async Task InitializeAsync()
    {
        var repository = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(repository.FullName, "RenriLor.slnx")))
        {
            repository = repository.Parent!;
        }

        var source = Path.Combine(repository.FullName, "stubs", "client");
        foreach (var file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
        {
            var target = Path.Combine(ClientRoot, Path.GetRelativePath(source, file));
            Directory.CreateDirectory(Path.GetDirectoryName(target)!);
            File.Copy(file, target);
        }

        Environment.SetEnvironmentVariable("RENRILOR_CLIENT_ROOT", ClientRoot);
        Environment.SetEnvironmentVariable("RENRILOR_LOG_ROOT", Path.Combine(root, "logs"));
        Environment.SetEnvironmentVariable("RENRILOR_BOOTSTRAP_EXE", Path.Combine(AppContext.BaseDirectory, "RenriLor.GameBootstrap"));
        stub = await PortalStub.StartAsync("--Portal:Launch:ServerPort=29123");
    }

    public async Task DisposeAsync()
    {
        await stub.DisposeAsync();
        foreach (var name in Variables)
        {
            Environment.SetEnvironmentVariable(name, null);
        }
        Directory.Delete(root, true);
    }

    private MainViewModel NewViewModel() => new(
        GameProcessServiceFactory.Create(),
        new ClientIntegrityValidator(),
        apiClient: new RenriLorApiClient(stub.BaseUrl),
        credentialStore: new LocalCredentialStore(Path.Combine(root, "credentials.json")));

    [Fact]
    public async Task Play_SignedIn_StartsGameWithSession_ReturnsToReady_AndLogs()
    {
        var vm = NewViewModel();
        vm.LoginIdentifier = PortalStub.Username;
        vm.LoginPassword = PortalStub.Password;
        await vm.LoginCommand.ExecuteAsync();
        var events = new List<string>();
        vm.GameStarted += (_, _) => events.Add("started");
        vm.GameEnded += (_, _) => events.Add("ended");

        await vm.PlayCommand.ExecuteAsync();

        Assert.Equal(["started", "ended"], events);
        Assert.Equal((LauncherState.Ready, "Client ready"), (vm.State, vm.StatusMessage));
        var launch = File.ReadAllLines(Path.Combine(ClientRoot, "element", "launch.txt"));
        Assert.Equal("coreclient", launch[0]);
        var session = JsonSerializer.Deserialize<LaunchSessionDto>(launch[1])!;
        Assert.Equal((176, "127.0.0.1", 29123), (session.ClientRevision, session.ServerHost, session.ServerPort));
        Assert.True(Guid.TryParse(session.LaunchSessionId, out _));
        Assert.Contains(" | START | ", LogText);
        Assert.Contains(" | EXIT | ", LogText);
    }

    [Fact]
    public async Task Crash_ThenPlayAgain()
    {
        var vm = NewViewModel();
        Environment.SetEnvironmentVariable("ELEMENTCLIENT_EXIT_CODE", "3");

        await vm.PlayCommand.ExecuteAsync();
        Assert.Equal((LauncherState.Error, "Game closed unexpectedly (exit code 3).", true), (vm.State, vm.StatusMessage, vm.HasGameCrash));

        Environment.SetEnvironmentVariable("ELEMENTCLIENT_EXIT_CODE", null);
        await vm.PlayAgainCommand.ExecuteAsync();
        Assert.Equal((LauncherState.Ready, "Client ready", false), (vm.State, vm.StatusMessage, vm.HasGameCrash));
    }

    [Fact]
    public async Task ModifiedClient_StopsPlay_VerifyAfterRestoreEndsReady()
    {
        var vm = NewViewModel();
        var original = File.ReadAllBytes(GameExe);
        File.AppendAllText(GameExe, "# modified\n");

        await vm.PlayCommand.ExecuteAsync();
        Assert.Equal(LauncherState.RepairRequired, vm.State);
        Assert.Equal("CLIENT MODIFIED: element/elementclient.exe (hash mismatch). Javítás szükséges!", vm.StatusMessage);
        Assert.True(vm.HasGameCrash);

        File.WriteAllBytes(GameExe, original);
        await vm.VerifyAfterCrashCommand.ExecuteAsync();
        Assert.Equal((LauncherState.Ready, "Client ready", false), (vm.State, vm.StatusMessage, vm.HasGameCrash));

        File.WriteAllText(Path.Combine(ClientRoot, ClientIntegrityValidator.ManifestFileName), "{");
        await vm.PlayCommand.ExecuteAsync();
        Assert.Equal((LauncherState.Error, true), (vm.State, vm.HasGameCrash));
        Assert.StartsWith("Integritás hiba: ", vm.StatusMessage);
    }

    [Fact]
    public async Task LaunchFailures_HelperReportsError_NoHelper_AreShownAndLogged()
    {
        var vm = NewViewModel();
        File.SetUnixFileMode(GameExe, UnixFileMode.UserRead | UnixFileMode.UserWrite);

        await vm.PlayCommand.ExecuteAsync();
        Assert.StartsWith("Game launch failed: GameBootstrap reported error: ", vm.StatusMessage);
        Assert.Equal(LauncherState.Error, vm.State);

        Environment.SetEnvironmentVariable("RENRILOR_BOOTSTRAP_EXE", null);
        await vm.PlayAgainCommand.ExecuteAsync();
        Assert.StartsWith("Game launch failed: RenriLor.GameBootstrap.exe not found.", vm.StatusMessage);
        Assert.Contains(" | ERROR | type=FileNotFoundException", LogText);
    }
}
