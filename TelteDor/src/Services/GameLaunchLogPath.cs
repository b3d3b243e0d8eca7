/*
 * Chooses where the launch log file lives and can open its folder in Explorer. A set
 * RENRILOR_LOG_ROOT wins first. Otherwise the nearest ancestor folder that holds WORKSPACE.json is
 * used. Failing both, the log goes to LocalApplicationData\RenriLor\logs.
 */
using System.IO;

namespace TelteDor.Services;

public static class GameLaunchLogPath
{
    public static string Resolve(string applicationBaseDirectory)
    {
        // A set RENRILOR_LOG_ROOT always wins, even if that folder does not exist yet.
        var configuredRoot = Environment.GetEnvironmentVariable("RENRILOR_LOG_ROOT");
        if (!string.IsNullOrWhiteSpace(configuredRoot))
        {
            return Path.Combine(Path.GetFullPath(configuredRoot), "game-launch.log");
        }

        // Walks upward from the base directory. For example, from C:\ws\game\bin\Debug, if
        // C:\ws\WORKSPACE.json exists, the log is C:\ws\runtime\logs\game-launch.log. The loop
        // stops at the drive root, whose Parent is null.
        for (var current = new DirectoryInfo(Path.GetFullPath(applicationBaseDirectory));
             current is not null;
             current = current.Parent)
        {
            if (File.Exists(Path.Combine(current.FullName, "WORKSPACE.json")))
            {
                return Path.Combine(current.FullName, "runtime", "logs", "game-launch.log");
            }
        }

        return Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "RenriLor",
            "logs",
            "game-launch.log");
    }

    public static void OpenFolder(string logFile)
    {
        var directory = Path.GetDirectoryName(Path.GetFullPath(logFile))
            ?? throw new InvalidOperationException("A logkönyvtár nem oldható fel.");
        // Creates the folder first, so Explorer can open it even before any log has been written.
        Directory.CreateDirectory(directory);
        _ = System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo
        {
            FileName = "explorer.exe",
            Arguments = directory,
            UseShellExecute = true
        });
    }
}
