/*
 * Launches the game directly through an IProcessRunner, with no bootstrap process and no pipe. It
 * uses the same single-launch guard as the bootstrap-based service. It resolves the target, runs
 * it, logs the start through a wrapped callback, and logs either the result or the failure. The
 * busy flag is always reset in finally. LaunchWithSessionAsync ignores its session and simply
 * delegates to LaunchAndMonitorAsync, so both entry points behave the same here.
 */
using TelteDor.Models;
using RenriLor.Protocol;

namespace TelteDor.Services;

public sealed class GameProcessService : IGameProcessService
{
    private readonly string clientRoot;
    private readonly GameExecutableResolver executableResolver;
    private readonly IProcessRunner processRunner;
    private readonly object sync = new();
    private readonly IGameLaunchLogger logger;

    private bool isRunning;

    public GameProcessService(
        string clientRoot,
        GameExecutableResolver executableResolver,
        IProcessRunner processRunner,
        IGameLaunchLogger? launchLogger = null)
    {
        this.clientRoot = clientRoot;
        this.executableResolver = executableResolver;
        this.processRunner = processRunner;
        logger = launchLogger ?? NullGameLaunchLogger.Instance;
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

    public Task<GameProcessResult> LaunchWithSessionAsync(
        LaunchSessionDto? session,
        Action<int> onStarted,
        CancellationToken cancellationToken = default)
    {
        // In the managed-process fallback the session is not consumed (no bootstrap IPC).
        return LaunchAndMonitorAsync(onStarted, cancellationToken);
    }

    public async Task<GameProcessResult> LaunchAndMonitorAsync(
        Action<int> onStarted,
        CancellationToken cancellationToken = default)
    {
        // Check-and-set under the lock; a call made while a launch is in progress throws instead
        // of waiting.
        lock (sync)
        {
            if (isRunning)
            {
                throw new InvalidOperationException("A játék már fut.");
            }

            isRunning = true;
        }

        GameLaunchTarget? target = null;
        try
        {
            target = executableResolver.Resolve(clientRoot);
            var result = await processRunner.RunAsync(
                target,
                processId =>
                {
                    logger.Started(target, processId);
                    onStarted(processId);
                },
                cancellationToken).ConfigureAwait(false);
            logger.Finished(result);

            return result;
        }
        catch (Exception exception)
        {
            // The bare throw keeps the original stack trace after logging.
            logger.Failed(exception);
            throw;
        }
        finally
        {
            lock (sync)
            {
                isRunning = false;
            }
        }
    }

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
