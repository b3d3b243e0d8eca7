/*
 * Holds the dependencies and the shared busy flag used by the bootstrap-based launcher. The launch
 * logic in the other partial part reads these fields. IsRunning reads the flag under the same lock
 * that guards the check-and-set. LaunchAndMonitorAsync passes a null session, which selects the
 * fallback session. When no logger is supplied, a no-op logger is used so the launch code can call
 * it unconditionally.
 */
using TelteDor.Models;
using RenriLor.Protocol;

namespace TelteDor.Services;

public sealed partial class GameBootstrapProcessService : IGameProcessService
{
    private readonly string clientRoot;
    private readonly GameExecutableResolver executableResolver;
    private readonly GameBootstrapResolver bootstrapResolver;
    private readonly object sync = new();
    private readonly IGameLaunchLogger logger;

    /// <summary>
    /// Guarded by sync. It is true from the moment a launch claims it until that launch's finally
    /// block runs.
    /// </summary>
    private bool isRunning;

    public GameBootstrapProcessService(
        string clientRoot,
        GameExecutableResolver executableResolver,
        GameBootstrapResolver bootstrapResolver,
        IGameLaunchLogger? launchLogger = null)
    {
        this.clientRoot = clientRoot;
        this.executableResolver = executableResolver;
        this.bootstrapResolver = bootstrapResolver;
        this.logger = launchLogger ?? NullGameLaunchLogger.Instance;
    }

    public bool IsRunning
    {
        get
        {
            lock (sync)
            {
                return isRunning;
            }
        }
    }

    public async Task<GameProcessResult> LaunchAndMonitorAsync(
        Action<int> onStarted,
        CancellationToken cancellationToken = default)
    {
        // No session -> dev/fallback session.
        return await LaunchWithSessionAsync(null, onStarted, cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// Swallows every callback, so launches behave the same whether or not a real logger was
    /// configured.
    /// </summary>
    private sealed class NullGameLaunchLogger : IGameLaunchLogger
    {
        public static NullGameLaunchLogger Instance { get; } = new();

        public void Started(GameLaunchTarget target, int processId)
        {
        }

        public void Finished(GameProcessResult result)
        {
        }

        public void Failed(Exception exception)
        {
        }
    }
}
