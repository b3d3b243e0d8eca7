using RenriLor.ApiClient;
using RenriLor.Security;
using TelteDor.Models;
using TelteDor.Services;
using TelteDor.ViewModels;

namespace RenriLor.Tests;

public class MainViewModelTests : IAsyncLifetime
{
    private readonly string credentialsFile = Path.Combine(Path.GetTempPath(), $"renrilor-credentials-{Guid.NewGuid():N}.json");
    private PortalStub stub = null!;

    public async Task InitializeAsync() => stub = await PortalStub.StartAsync();

    public async Task DisposeAsync()
    {
        await stub.DisposeAsync();
        File.Delete(credentialsFile);
    }

    /// <summary>
    /// The view model as the program wires it, on the stand-in and a temporary credential file.
    /// </summary>
    private MainViewModel NewViewModel(string? baseUrl = null) => new(
        GameProcessServiceFactory.Create(),
        new ClientIntegrityValidator(),
        apiClient: new RenriLorApiClient(baseUrl ?? stub.BaseUrl),
        credentialStore: new LocalCredentialStore(credentialsFile));

    private static async Task SignInAsync(MainViewModel vm, string password = PortalStub.Password)
    {
        vm.LoginIdentifier = " tester ";
        vm.LoginPassword = password;
        await vm.LoginCommand.ExecuteAsync();
    }

    [Fact]
    public async Task SignIn_Remembered_RestoredAtStart_SignOut()
    {
        var vm = NewViewModel();
        await SignInAsync(vm);

        Assert.Equal("Tester", vm.CurrentUser?.DisplayName);
        Assert.Equal("Tester  ▾", vm.UserDisplayName);
        Assert.Equal("Bejelentkezve: Tester", vm.StatusMessage);
        Assert.Equal("tester", (await new LocalCredentialStore(credentialsFile).LoadCredentialsAsync())?.Identifier);

        var restarted = NewViewModel();
        await restarted.InitializeAsync();
        Assert.True(restarted.IsAuthenticated);
        Assert.Equal("Üdv újra, Tester!", restarted.StatusMessage);

        await restarted.LogoutCommand.ExecuteAsync();
        Assert.Null(restarted.CurrentUser);
        Assert.False(File.Exists(credentialsFile));
    }

    [Fact]
    public async Task SignInErrors_BlankFields_WrongPassword_DeadStoredToken_NoConnection()
    {
        var vm = NewViewModel();
        vm.LoginIdentifier = "tester";
        await vm.LoginAsync();
        Assert.Equal("Add meg a felhasználóneved vagy e-mail címed és a jelszavad.", vm.LoginErrorMessage);

        await SignInAsync(vm, "wrong");
        Assert.Equal("Invalid username or password.", vm.LoginErrorMessage);
        Assert.False(vm.IsAuthenticated);

        await new LocalCredentialStore(credentialsFile).SaveCredentialsAsync("dead-token", "tester", true);
        await NewViewModel().InitializeAsync();
        Assert.False(File.Exists(credentialsFile));

        await stub.StopAsync();
        await SignInAsync(vm);
        Assert.StartsWith("Csatlakozási hiba: ", vm.LoginErrorMessage);
    }

    [Fact]
    public async Task ServerStatus_Online_Maintenance_Offline()
    {
        var vm = NewViewModel();
        await vm.InitializeAsync();
        Assert.Equal(("RenriLor - PW Core 1.7.6", "●  ONLINE", "#4ADE80"), (vm.ServerName, vm.ServerStatusText, vm.ServerStatusColor));
        Assert.Equal("2x COINS / 2x DROP / 2x EXP", vm.ServerRatesText);

        await using (var maintenance = await PortalStub.StartAsync("--Portal:Server:Maintenance=true"))
        {
            var onMaintenance = NewViewModel(maintenance.BaseUrl);
            await onMaintenance.RefreshServerStatusCommand.ExecuteAsync();
            Assert.Equal(("●  MAINTENANCE", "#EF4444"), (onMaintenance.ServerStatusText, onMaintenance.ServerStatusColor));
        }

        await stub.StopAsync();
        await vm.RefreshServerStatusCommand.ExecuteAsync();
        Assert.Equal(("●  OFFLINE", "#EF4444"), (vm.ServerStatusText, vm.ServerStatusColor));
    }

    [Fact]
    public async Task Navigation_AndHeaderButton()
    {
        var vm = NewViewModel();
        vm.NavigateCommand.Execute(LauncherPage.News);
        Assert.Equal(LauncherPage.News, vm.CurrentPage);

        vm.OpenLoginCommand.Execute(null);
        Assert.Equal(LauncherPage.Login, vm.CurrentPage);

        await SignInAsync(vm);
        vm.OpenLoginCommand.Execute(null);
        Assert.Equal(LauncherPage.Settings, vm.CurrentPage);
    }
}
