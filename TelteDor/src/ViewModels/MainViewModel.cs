/*
 * Drives the launcher window: page navigation, sign-in and sign-out through the API client, the
 * server status banner, and the Play flow. Play runs an integrity check on the located client
 * folder, requests a launch session when an access token is held, then starts the game through the
 * process service. Along the way it moves a LauncherStateMachine through its states and raises
 * GameStarted and GameEnded around the running process. Command availability depends on State,
 * IsBusy, HasGameCrash and the login fields, so each setter that changes one of these re-raises
 * CanExecuteChanged on the commands that read it. InitializeAsync is meant to run once after
 * construction to restore a saved session and load the server status.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using TelteDor.Models;
using TelteDor.Services;
using TelteDor.Configuration;
using RenriLor.Security;
using RenriLor.Shared;
using RenriLor.Protocol;
using RenriLor.ApiClient;
using RenriLor.ApiClient.Models;

namespace TelteDor.ViewModels
{
    public sealed class MainViewModel : ViewModelBase
    {
        private readonly IGameProcessService gameProcessService;
        private readonly ClientIntegrityValidator integrityValidator;
        private readonly IRenriLorApiClient apiClient;
        private readonly ICredentialStore credentialStore;
        /// <summary>
        /// Starts in Ready, so Play is enabled before any integrity check has run.
        /// </summary>
        private readonly LauncherStateMachine stateMachine = new(LauncherState.Ready);
        /// <summary>
        /// Null when no folder was passed in and none could be located; VerifyClientAsync then
        /// skips the integrity check and lets Play go ahead.
        /// </summary>
        private readonly string? clientRoot;

        private LauncherPage currentPage = LauncherPage.Home;
        private bool hasGameCrash;
        private string statusMessage = "Client ready";
        /// <summary>
        /// Tokens from the last login or refresh; the access token is sent with the profile,
        /// launch-session and logout calls, and null makes Play start the game without a session.
        /// </summary>
        private AuthTokenResponse? authTokens;
        private AccountProfile? currentUser;
        private string loginIdentifier = string.Empty;
        private string loginPassword = string.Empty;
        private bool rememberMe = true;
        private bool isBusy;
        private string? loginErrorMessage;

        /// <summary>
        /// Built-in banner values, shown until LoadServerStatusAsync finds a matching server entry;
        /// a failed load changes only the status text and color.
        /// </summary>
        private string serverName = "PW Core 1.7.6";
        private string serverStatusText = "●  ONLINE";
        private string serverStatusColor = "#4ADE80";
        private string serverRatesText = "2x EXP / 2x DROP / 2x COINS";
        private ServerDetailDto? serverDetail;

        /// <summary>
        /// Parameterless path used by the window: the API client receives the RENRILOR_API_URL
        /// environment variable, which is null when unset, and clientRoot stays null so that it is
        /// located from the application folder.
        /// </summary>
        public MainViewModel()
            : this(GameProcessServiceFactory.Create(),
                   new ClientIntegrityValidator(),
                   clientRoot: null,
                   apiClient: new RenriLorApiClient(System.Environment.GetEnvironmentVariable("RENRILOR_API_URL")),
                   credentialStore: new LocalCredentialStore())
        {
        }

        public MainViewModel(
            IGameProcessService gameProcessService,
            ClientIntegrityValidator? integrityValidator = null,
            string? clientRoot = null,
            IRenriLorApiClient? apiClient = null,
            ICredentialStore? credentialStore = null)
        {
            this.gameProcessService = gameProcessService;
            // Each optional dependency falls back to a default instance, so a caller can supply
            // only the process service.
            this.integrityValidator = integrityValidator ?? new ClientIntegrityValidator();
            this.apiClient = apiClient ?? new RenriLorApiClient();
            this.credentialStore = credentialStore ?? new LocalCredentialStore();

            if (clientRoot is not null)
            {
                this.clientRoot = clientRoot;
            }
            else
            {
                // Any exception while locating the client folder is swallowed and leaves
                // clientRoot null, so construction does not fail; only the integrity check is
                // lost.
                try { this.clientRoot = new ClientRootLocator().Locate(System.AppContext.BaseDirectory); }
                catch { this.clientRoot = null; }
            }

            NavigationItems = new ObservableCollection<NavigationItemViewModel>
            {
                new("HOME", LauncherPage.Home),
                new("NEWS", LauncherPage.News),
                new("PATCH NOTES", LauncherPage.PatchNotes),
                new("STATUS", LauncherPage.Status),
                new("SETTINGS", LauncherPage.Settings),
                new("TOOLS", LauncherPage.Tools)
            };

            // Navigate acts only on a LauncherPage parameter; any other parameter is ignored.
            NavigateCommand = new RelayCommand(Navigate);
            // The can-execute predicates read live properties, so each property they depend on
            // must call RaiseCanExecuteChanged on the matching command whenever its value changes.
            PlayCommand = new AsyncRelayCommand(PlayAsync, () => IsPlayEnabled);
            PlayAgainCommand = new AsyncRelayCommand(PlayAgainAsync, () => HasGameCrash);
            VerifyAfterCrashCommand = new AsyncRelayCommand(PrepareVerificationAsync, () => HasGameCrash);
            OpenLogCommand = new RelayCommand(_ => OpenLogFolder());
            OpenLoginCommand = new RelayCommand(_ => OnHeaderUserClicked());
            // Sign-in needs both fields non-blank and no call in flight; AsyncRelayCommand
            // additionally disables the command while its own run is active.
            LoginCommand = new AsyncRelayCommand(LoginAsync, () => !IsBusy && !string.IsNullOrWhiteSpace(LoginIdentifier) && !string.IsNullOrWhiteSpace(LoginPassword));
            LogoutCommand = new AsyncRelayCommand(LogoutAsync, () => !IsBusy && IsAuthenticated);
            // No predicate is given, so refreshing is blocked only while a previous refresh
            // through this command is still running.
            RefreshServerStatusCommand = new AsyncRelayCommand(LoadServerStatusAsync);
        }

        /// <summary>
        /// GameStarted fires from the launch callback once the process exists; GameEnded fires
        /// after the launch call returns or throws, and only when GameStarted fired.
        /// </summary>
        public event System.EventHandler? GameStarted;
        public event System.EventHandler? GameEnded;

        public ObservableCollection<NavigationItemViewModel> NavigationItems { get; }

        public LauncherPage CurrentPage
        {
            get => currentPage;
            set => SetProperty(ref currentPage, value);
        }

        /// <summary>
        /// Read straight from the state machine; change notifications for it come from
        /// TransitionTo, not from here.
        /// </summary>
        public LauncherState State => stateMachine.Current;

        /// <summary>
        /// Also false while a game process is running, even if State reads Ready.
        /// </summary>
        public bool IsPlayEnabled => State == LauncherState.Ready && !gameProcessService.IsRunning;

        public bool HasGameCrash
        {
            get => hasGameCrash;
            private set
            {
                // PlayAgain and Verify read this flag in their predicates, so they are re-queried
                // only when the value really changes.
                if (SetProperty(ref hasGameCrash, value))
                {
                    PlayAgainCommand.RaiseCanExecuteChanged();
                    VerifyAfterCrashCommand.RaiseCanExecuteChanged();
                }
            }
        }

        public string StatusMessage
        {
            get => statusMessage;
            private set => SetProperty(ref statusMessage, value);
        }

        // --- AUTH PROPERTIES ---
        public bool IsAuthenticated => currentUser is not null;

        public AccountProfile? CurrentUser
        {
            get => currentUser;
            private set
            {
                // IsAuthenticated and UserDisplayName are computed from currentUser, and
                // LogoutCommand depends on it, so all three are refreshed after a real change.
                if (SetProperty(ref currentUser, value))
                {
                    OnPropertyChanged(nameof(IsAuthenticated));
                    OnPropertyChanged(nameof(UserDisplayName));
                    LogoutCommand.RaiseCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// For example, a null DisplayName with Username "bob" shows "bob  ▾", both names null show
        /// "Account  ▾", and signed out shows the sign-in label.
        /// </summary>
        public string UserDisplayName => currentUser is not null
            ? (currentUser.DisplayName ?? currentUser.Username ?? "Account") + "  ▾"
            : "SIGN IN  ▾";

        public string LoginIdentifier
        {
            get => loginIdentifier;
            // Re-queried on every edit so the sign-in button enables as soon as both fields hold
            // non-blank text.
            set { if (SetProperty(ref loginIdentifier, value)) LoginCommand.RaiseCanExecuteChanged(); }
        }

        public string LoginPassword
        {
            get => loginPassword;
            set { if (SetProperty(ref loginPassword, value)) LoginCommand.RaiseCanExecuteChanged(); }
        }

        public bool RememberMe
        {
            get => rememberMe;
            set => SetProperty(ref rememberMe, value);
        }

        public bool IsBusy
        {
            get => isBusy;
            private set
            {
                // IsBusy gates both login and logout, so either command is disabled while the
                // other's call is running.
                if (SetProperty(ref isBusy, value))
                {
                    LoginCommand.RaiseCanExecuteChanged();
                    LogoutCommand.RaiseCanExecuteChanged();
                }
            }
        }

        public string? LoginErrorMessage
        {
            get => loginErrorMessage;
            private set
            {
                if (SetProperty(ref loginErrorMessage, value))
                {
                    OnPropertyChanged(nameof(HasLoginError));
                }
            }
        }

        /// <summary>
        /// Whitespace-only messages count as no error, so a blank message hides the error display.
        /// </summary>
        public bool HasLoginError => !string.IsNullOrWhiteSpace(loginErrorMessage);

        public string ServerName
        {
            get => serverName;
            private set => SetProperty(ref serverName, value);
        }

        public string ServerStatusText
        {
            get => serverStatusText;
            private set => SetProperty(ref serverStatusText, value);
        }

        public string ServerStatusColor
        {
            get => serverStatusColor;
            private set => SetProperty(ref serverStatusColor, value);
        }

        public string ServerRatesText
        {
            get => serverRatesText;
            private set => SetProperty(ref serverRatesText, value);
        }

        public ServerDetailDto? ServerDetail
        {
            get => serverDetail;
            private set => SetProperty(ref serverDetail, value);
        }

        public RelayCommand NavigateCommand { get; }
        public AsyncRelayCommand PlayCommand { get; }
        public AsyncRelayCommand PlayAgainCommand { get; }
        public AsyncRelayCommand VerifyAfterCrashCommand { get; }
        public RelayCommand OpenLogCommand { get; }
        public RelayCommand OpenLoginCommand { get; }
        public AsyncRelayCommand LoginCommand { get; }
        public AsyncRelayCommand LogoutCommand { get; }
        public AsyncRelayCommand RefreshServerStatusCommand { get; }

        /// <summary>
        /// A saved refresh token is exchanged for fresh tokens and the profile is loaded. If
        /// RememberMe was stored, the new refresh token is saved again. Any exception along the
        /// way, including a rejected token, clears the stored credentials. After that attempt,
        /// whether it succeeded or was caught, the server status is loaded.
        /// </summary>
        public async Task InitializeAsync()
        {
            try
            {
                var saved = await credentialStore.LoadCredentialsAsync().ConfigureAwait(false);
                // With no saved entry or an empty refresh token nothing is restored and nothing is
                // cleared.
                if (saved is not null && !string.IsNullOrEmpty(saved.RefreshToken))
                {
                    LoginIdentifier = saved.Identifier ?? string.Empty;
                    RememberMe = saved.RememberMe;
                    
                    var tokens = await apiClient.RefreshTokenAsync(saved.RefreshToken).ConfigureAwait(false);
                    authTokens = tokens;
                    
                    var profile = await apiClient.GetProfileAsync(tokens.AccessToken).ConfigureAwait(false);
                    CurrentUser = profile;
                    
                    if (saved.RememberMe)
                    {
                        // The username from the profile is preferred as the stored identifier and
                        // the saved identifier is the fallback.
                        await credentialStore.SaveCredentialsAsync(tokens.RefreshToken, profile.Username ?? saved.Identifier, true).ConfigureAwait(false);
                    }
                    StatusMessage = $"Üdv újra, {profile.DisplayName ?? profile.Username}!";
                }
            }
            catch
            {
                await credentialStore.ClearCredentialsAsync().ConfigureAwait(false);
            }

            await LoadServerStatusAsync().ConfigureAwait(false);
        }

        public async Task LoadServerStatusAsync()
        {
            try
            {
                var status = await apiClient.GetServerStatusAsync().ConfigureAwait(false);
                // Only the entry keyed "renrilor" is shown; a missing key keeps the built-in
                // defaults.
                if (status.Servers is not null && status.Servers.TryGetValue("renrilor", out var server))
                {
                    ServerDetail = server;
                    // Name "Core" with tagline "PvP" shows "Core - PvP"; a null or empty tagline
                    // shows just "Core".
                    ServerName = server.Name + (string.IsNullOrEmpty(server.Tagline) ? "" : " - " + server.Tagline);
                    ServerStatusText = server.Maintenance ? "●  MAINTENANCE" : "●  ONLINE";
                    ServerStatusColor = server.Maintenance ? "#EF4444" : "#4ADE80";

                    // Each rate becomes its value followed by its upper-cased key, so key "exp"
                    // with value "2x" reads "2x EXP"; a null or empty rate set keeps the previous
                    // text.
                    if (server.Rates is not null && server.Rates.Count > 0)
                    {
                        ServerRatesText = string.Join(" / ", server.Rates.Select(r => $"{r.Value} {r.Key.ToUpperInvariant()}"));
                    }
                }
            }
            catch
            {
                // Any failure marks the server offline but keeps the last name, rates and detail
                // that were shown.
                ServerStatusText = "●  OFFLINE";
                ServerStatusColor = "#EF4444";
            }
        }

        public async Task LoginAsync()
        {
            // The command predicate makes the same check, but this public method can be called
            // without it, so it sets an error message here instead.
            if (string.IsNullOrWhiteSpace(LoginIdentifier) || string.IsNullOrWhiteSpace(LoginPassword))
            {
                LoginErrorMessage = "Add meg a felhasználóneved vagy e-mail címed és a jelszavad.";
                return;
            }

            IsBusy = true;
            LoginErrorMessage = null;
            try
            {
                // The identifier is trimmed and the password is sent as typed.
                var tokens = await apiClient.LoginAsync(LoginIdentifier.Trim(), LoginPassword).ConfigureAwait(false);
                authTokens = tokens;

                var profile = await apiClient.GetProfileAsync(tokens.AccessToken).ConfigureAwait(false);
                CurrentUser = profile;

                // Without RememberMe any earlier saved credentials are removed, so the next start
                // does not restore this session.
                if (RememberMe)
                {
                    await credentialStore.SaveCredentialsAsync(tokens.RefreshToken, LoginIdentifier.Trim(), true).ConfigureAwait(false);
                }
                else
                {
                    await credentialStore.ClearCredentialsAsync().ConfigureAwait(false);
                }

                // The password is cleared only after success; on failure it stays so the user can
                // retry.
                LoginPassword = string.Empty;
                CurrentPage = LauncherPage.Home;
                StatusMessage = $"Bejelentkezve: {profile.DisplayName ?? profile.Username}";
            }
            catch (RenriLorApiException ex)
            {
                LoginErrorMessage = ex.Message;
            }
            catch (System.Exception ex)
            {
                LoginErrorMessage = $"Csatlakozási hiba: {ex.Message}";
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Server-side logout is best effort: its failure is swallowed, and the tokens, the user
        /// and the stored credentials are cleared locally either way.
        /// </summary>
        public async Task LogoutAsync()
        {
            // Guards direct calls; through the command, the predicate already blocks a busy state.
            if (IsBusy) return;
            IsBusy = true;
            try
            {
                try
                {
                    if (authTokens is not null)
                    {
                        await apiClient.LogoutAsync(authTokens.AccessToken).ConfigureAwait(false);
                    }
                }
                catch { }
            }
            finally
            {
                authTokens = null;
                CurrentUser = null;
                await credentialStore.ClearCredentialsAsync().ConfigureAwait(false);
                StatusMessage = "Kijelentkezve.";
                IsBusy = false;
            }
        }

        /// <summary>
        /// The header opens the login page when signed out and the settings page when signed in.
        /// </summary>
        private void OnHeaderUserClicked()
        {
            if (!IsAuthenticated)
            {
                CurrentPage = LauncherPage.Login;
            }
            else
            {
                // Go to settings/account page
                CurrentPage = LauncherPage.Settings;
            }
        }

        private void Navigate(object? parameter)
        {
            if (parameter is LauncherPage page)
            {
                CurrentPage = page;
            }
        }

        /// <summary>
        /// Order: integrity check, then play session, then process start; any failure stops at
        /// Error or RepairRequired and sets HasGameCrash so PlayAgain and Verify become
        /// available.
        /// </summary>
        private async Task PlayAsync()
        {
            // A previous crash flag is cleared first, which also disables PlayAgain and Verify for
            // the duration of this attempt.
            HasGameCrash = false;

            // On failure VerifyClientAsync has already set the state, the message and the crash
            // flag.
            if (!await VerifyClientAsync().ConfigureAwait(false))
            {
                return;
            }

            LaunchSessionDto? session = null;
            // A launch session is requested only when tokens are held from a login or a restored
            // session.
            if (authTokens is not null)
            {
                TransitionTo(LauncherState.CreatingLaunchSession);
                StatusMessage = "Játék munkamenet lekérése…";
                try
                {
                    var sessionResponse = await apiClient.CreateGameLaunchSessionAsync(authTokens.AccessToken).ConfigureAwait(false);
                    session = sessionResponse.ToDto();
                }
                catch (System.Exception ex)
                {
                    TransitionTo(LauncherState.Error);
                    StatusMessage = $"Munkamenet hiba: {ex.Message}";
                    HasGameCrash = true;
                    RefreshCommands();
                    return;
                }
            }
            else
            {
                // Without tokens the game starts with a null session; the CreatingLaunchSession step is
                // still taken so the state machine accepts Launching next.
                TransitionTo(LauncherState.CreatingLaunchSession);
                StatusMessage = "Játékindítás előkészítése…";
            }

            TransitionTo(LauncherState.Launching);

            // Set inside the start callback and read in finally, so GameEnded is raised only when
            // the process actually started.
            bool processStarted = false;
            try
            {
                var result = await gameProcessService.LaunchWithSessionAsync(
                    session,
                    processId =>
                    {
                        processStarted = true;
                        // AuthHandshake and InGame are entered back to back, since the callback
                        // fires once the process already exists.
                        TransitionTo(LauncherState.AuthHandshake);
                        TransitionTo(LauncherState.InGame);
                        StatusMessage = $"Game running (PID {processId})";
                        GameStarted?.Invoke(this, System.EventArgs.Empty);
                    });

                // Only NormalExit returns to Ready, by way of ClientCheck; any other
                // classification is treated as a crash and enables PlayAgain and Verify.
                if (result.Classification == GameExitClassifier.NormalExit)
                {
                    TransitionTo(LauncherState.ClientCheck);
                    TransitionTo(LauncherState.Ready);
                    StatusMessage = "Client ready";
                }
                else
                {
                    TransitionTo(LauncherState.Error);
                    StatusMessage = $"Game closed unexpectedly (exit code {result.ExitCode}).";
                    HasGameCrash = true;
                }
            }
            catch (System.Exception exception)
            {
                // The exception may come from a state where Error is not allowed, so it is
                // checked first to avoid throwing inside the catch.
                if (State != LauncherState.Error && stateMachine.CanTransitionTo(LauncherState.Error))
                {
                    TransitionTo(LauncherState.Error);
                }
                StatusMessage = $"Game launch failed: {exception.Message}";
                HasGameCrash = true;
            }
            finally
            {
                // Pairing GameEnded with the earlier GameStarted means the window is restored only
                // after a game that really ran.
                if (processStarted)
                {
                    GameEnded?.Invoke(this, System.EventArgs.Empty);
                }
                RefreshCommands();
            }
        }

        /// <summary>
        /// Walks the state machine back to Ready before retrying, since PlayAsync expects to
        /// start from there.
        /// </summary>
        private async Task PlayAgainAsync()
        {
            ResetAfterCrash();
            await PlayAsync();
        }

        /// <summary>
        /// After resetting from a failure state, the check is rerun. Without a client folder the
        /// check is skipped and the state stays as the reset left it.
        /// </summary>
        private async Task PrepareVerificationAsync()
        {
            ResetAfterCrash();
            if (await VerifyClientAsync().ConfigureAwait(false))
            {
                // Verifying is entered only when the check actually ran, so the move back to Ready
                // is made only in that case.
                if (State == LauncherState.Verifying)
                {
                    TransitionTo(LauncherState.Ready);
                }
                StatusMessage = "Client ready";
            }
        }

        /// <summary>
        /// The integrity check that Play and Verify share; false leaves RepairRequired, or Error when
        /// the check itself fails. Without a client folder the check is skipped and the state is left
        /// as it was.
        /// </summary>
        private async Task<bool> VerifyClientAsync()
        {
            if (clientRoot is not null && System.IO.Directory.Exists(clientRoot))
            {
                TransitionTo(LauncherState.Verifying);
                StatusMessage = "Kliens integritás ellenőrzése…";
                ClientIntegrityResult integrity;
                try
                {
                    integrity = await integrityValidator.ValidateAsync(clientRoot).ConfigureAwait(false);
                }
                catch (System.Exception ex)
                {
                    TransitionTo(LauncherState.Error);
                    StatusMessage = $"Integritás hiba: {ex.Message}";
                    HasGameCrash = true;
                    RefreshCommands();
                    return false;
                }
                if (!integrity.IsSuccess)
                {
                    // Only the first violation is shown in the status message.
                    var violation = integrity.Violations[0];
                    TransitionTo(LauncherState.RepairRequired);
                    StatusMessage = $"CLIENT MODIFIED: {violation.RelativePath} ({violation.Reason}). Javítás szükséges!";
                    HasGameCrash = true;
                    RefreshCommands();
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// The log location is resolved from the application folder and then opened.
        /// </summary>
        private static void OpenLogFolder() =>
            GameLaunchLogPath.OpenFolder(GameLaunchLogPath.Resolve(System.AppContext.BaseDirectory));

        /// <summary>
        /// Each failure state has its own legal route back to Ready; from any other state
        /// only the crash flag is cleared.
        /// </summary>
        private void ResetAfterCrash()
        {
            // Error goes back through Loading and ClientCheck, while RepairRequired goes back
            // through Verifying.
            if (State == LauncherState.Error)
            {
                TransitionTo(LauncherState.Loading);
                TransitionTo(LauncherState.ClientCheck);
                TransitionTo(LauncherState.Ready);
            }
            else if (State == LauncherState.RepairRequired)
            {
                TransitionTo(LauncherState.Verifying);
                TransitionTo(LauncherState.Ready);
            }

            HasGameCrash = false;
        }

        /// <summary>
        /// Every state change in this class goes through here, so State and IsPlayEnabled are
        /// re-announced and the three launch commands re-query CanExecute each time.
        /// </summary>
        private void TransitionTo(LauncherState next)
        {
            stateMachine.TransitionTo(next);
            OnPropertyChanged(nameof(State));
            OnPropertyChanged(nameof(IsPlayEnabled));
            RefreshCommands();
        }

        /// <summary>
        /// Only the launch commands are refreshed here; the login and logout commands are refreshed
        /// by the setters of the properties they read.
        /// </summary>
        private void RefreshCommands()
        {
            PlayCommand.RaiseCanExecuteChanged();
            PlayAgainCommand.RaiseCanExecuteChanged();
            VerifyAfterCrashCommand.RaiseCanExecuteChanged();
        }
    }

    /// <summary>
    /// Pairs a menu label with its target page; NavigateCommand receives the page as its parameter.
    /// </summary>
    public sealed record NavigationItemViewModel(string Label, LauncherPage Page);
}
