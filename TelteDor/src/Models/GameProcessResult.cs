namespace TelteDor.Models;

public sealed record GameProcessResult(int ProcessId, int ExitCode, DateTimeOffset StartedAt, DateTimeOffset ExitedAt)
{
    public string Classification => GameExitClassifier.Classify(ExitCode);
}
