using TelteDor.Models;

namespace TelteDor.Services;

public interface IGameLaunchLogger
{
    void Started(GameLaunchTarget target, int processId);

    void Finished(GameProcessResult result);

    void Failed(Exception exception);
}
