using TelteDor.Models;

namespace TelteDor.Services;

/// <summary>
/// Starts the game directly and completes when it exits; onStarted gets the process id.
/// </summary>
public interface IProcessRunner
{
    Task<GameProcessResult> RunAsync(GameLaunchTarget target, Action<int> onStarted, CancellationToken cancellationToken = default);
}
