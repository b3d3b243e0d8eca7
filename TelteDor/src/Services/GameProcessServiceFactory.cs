/*
 * Assembles the bootstrap-backed game service. The client root is located from the application
 * base directory. Launch events go to a file logger at the path GameLaunchLogPath picks, and the
 * executable and bootstrap resolvers are built with their defaults.
 */
using TelteDor.Configuration;

namespace TelteDor.Services;

/// <summary>
/// Creates the game process service backed by the bootstrap process.
/// </summary>
public static class GameProcessServiceFactory
{
    public static IGameProcessService Create()
    {
        var locator = new ClientRootLocator();
        var clientRoot = locator.Locate(AppContext.BaseDirectory);
        var resolver = new GameExecutableResolver();

        var bootstrapResolver = new GameBootstrapResolver();
        var launchLogPath = GameLaunchLogPath.Resolve(AppContext.BaseDirectory);
        IGameLaunchLogger launchLogger = new FileGameLaunchLogger(launchLogPath);

        return new GameBootstrapProcessService(clientRoot, resolver, bootstrapResolver, launchLogger);
    }
}
