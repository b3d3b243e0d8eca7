namespace TelteDor.Models;

public sealed record GameLaunchTarget(string ExecutablePath, string WorkingDirectory);
