/*
 * Launches the game through a separate bootstrap process and monitors it until it exits. The
 * method first claims the service's busy flag under the lock. It then resolves both the game
 * executable and the bootstrap executable, and starts the bootstrap with a named-pipe name. After
 * a handshake over that pipe, it sends one launch request carrying the session. It then reads
 * status updates: a Started status reports the game's process id to the caller, and a
 * ProcessExited status supplies the exit code. The busy flag is cleared in finally, so a failed
 * launch does not block the next one. Any failure is logged and rethrown.
 */
using TelteDor.Models;
using RenriLor.Protocol;

namespace TelteDor.Services;

public sealed partial class GameBootstrapProcessService
{
    public async Task<GameProcessResult> LaunchWithSessionAsync(
        LaunchSessionDto? session,
        Action<int> onStarted,
        CancellationToken cancellationToken = default)
    {
        // The check and the set happen under one lock, so two concurrent calls cannot both pass;
        // the second throws instead of starting another game.
        lock (sync)
        {
            if (isRunning)
            {
                throw new InvalidOperationException("A játék már fut.");
            }

            isRunning = true;
        }

        // Taken before any resolution, so the reported duration also covers bootstrap startup and
        // the pipe handshake.
        var startedAtUtc = DateTimeOffset.UtcNow;
        GameLaunchTarget? target = null;

        try
        {
            target = executableResolver.Resolve(clientRoot);
            var bootstrapExe = bootstrapResolver.Resolve();

            // Real session when provided; otherwise a dev/fallback session.
            var effectiveSession = session
                ?? new LaunchSessionDto(
                    Guid.NewGuid().ToString("D"),
                    "dev_session_token_01",
                    1,
                    1024,
                    1,
                    1,
                    1,
                    "login-server.example",
                    29000,
                    DateTimeOffset.UtcNow.AddSeconds(45));

            // Declared before the process object, so at method exit the process is disposed first
            // and the pipe server after it.
            await using var pipeServer = new NamedPipeBootstrapServer();

            // The pipe name travels on the command line so the bootstrap knows which pipe to
            // connect back to.
            var psi = new System.Diagnostics.ProcessStartInfo
            {
                FileName = bootstrapExe,
                Arguments = $"--pipe {pipeServer.PipeName}",
                WorkingDirectory = Path.GetDirectoryName(bootstrapExe) ?? AppContext.BaseDirectory,
                UseShellExecute = false,
                CreateNoWindow = true
            };

            using var process = new System.Diagnostics.Process { StartInfo = psi };
            if (!process.Start())
            {
                throw new InvalidOperationException($"Failed to start RenriLor.GameBootstrap.exe at {bootstrapExe}");
            }

            // The bootstrap has 15,000 ms to connect; the launch request below is only sent after
            // this wait and a successful handshake.
            await pipeServer.WaitForConnectionAsync(handshakeTimeoutMs: 15_000, cancellationToken)
                .ConfigureAwait(false);

            if (!await pipeServer.ReceiveHandshakeAndAcceptAsync(cancellationToken).ConfigureAwait(false))
            {
                throw new InvalidOperationException("Named pipe handshake with GameBootstrap failed.");
            }

            var request = new BootstrapLaunchRequest(
                Session: effectiveSession,
                ExecutablePath: target.ExecutablePath,
                WorkingDirectory: target.WorkingDirectory,
                Arguments: "coreclient");

            await pipeServer.SendLaunchRequestAsync(request, cancellationToken).ConfigureAwait(false);

            // Both values start as sentinels: a pid of 0 means no Started status arrived, and an
            // exit code of -1 means no ProcessExited status arrived.
            var realPid = 0;
            var processExitCode = -1;

            // The loop ends on cancellation, on a null status, or on ProcessExited. An Error
            // status throws, and any other status is ignored.
            while (!cancellationToken.IsCancellationRequested)
            {
                var status = await pipeServer.ReadStatusUpdateAsync(cancellationToken).ConfigureAwait(false);
                if (status is null)
                {
                    break;
                }

                if (status.Status == BootstrapProcessStatus.Started)
                {
                    realPid = status.ProcessId;
                    logger.Started(target, realPid);
                    // Exceptions thrown by the caller's callback propagate to the catch below,
                    // which logs them and ends the launch.
                    onStarted(realPid);
                }
                else if (status.Status == BootstrapProcessStatus.ProcessExited)
                {
                    processExitCode = status.ExitCode;
                    break;
                }
                else if (status.Status == BootstrapProcessStatus.Error)
                {
                    throw new InvalidOperationException($"GameBootstrap reported error: {status.Message}");
                }
            }

            // This waits for the bootstrap process itself, not the game. If the token is
            // cancelled, the resulting exception is logged and rethrown.
            await process.WaitForExitAsync(cancellationToken).ConfigureAwait(false);

            // If the game really reported -1, it is also replaced here by the bootstrap's own exit
            // code.
            if (processExitCode == -1)
            {
                processExitCode = process.ExitCode;
            }

            var gameResult = new GameProcessResult(realPid, processExitCode, startedAtUtc, DateTimeOffset.UtcNow);
            logger.Finished(gameResult);

            return gameResult;
        }
        catch (Exception exception)
        {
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
}
