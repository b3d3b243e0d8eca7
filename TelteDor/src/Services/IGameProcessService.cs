using TelteDor.Models;
using RenriLor.Protocol;

namespace TelteDor.Services;

public interface IGameProcessService
{
    bool IsRunning { get; }

    Task<GameProcessResult> LaunchWithSessionAsync(LaunchSessionDto? session, Action<int> onStarted, CancellationToken cancellationToken = default);

    Task<GameProcessResult> LaunchAndMonitorAsync(Action<int> onStarted, CancellationToken cancellationToken = default);
}
