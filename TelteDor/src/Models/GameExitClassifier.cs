namespace TelteDor.Models;

/// <summary>
/// Exit code 0 is a normal exit; any other code counts as a crash.
/// </summary>
public static class GameExitClassifier
{
    public const string NormalExit = "NormalExit";
    public const string Crash = "Crash";

    public static string Classify(int exitCode) => exitCode == 0 ? NormalExit : Crash;
}
