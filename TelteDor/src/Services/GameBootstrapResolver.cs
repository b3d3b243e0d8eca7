namespace TelteDor.Services;

/// <summary>
/// Resolves RenriLor.GameBootstrap.exe.
/// Order:
/// 1. RENRILOR_BOOTSTRAP_EXE env override.
/// 2. Same-directory bootstrap exe next to the launcher (installed layout).
/// 3. Dev workspace sibling project output (Debug, then Release).
/// 4. Common dev sibling: ../net10.0/RenriLor.GameBootstrap.exe.
/// </summary>
public sealed class GameBootstrapResolver
{
    /// <summary>
    /// Each found path is returned as a full path; the first existing candidate wins.
    /// </summary>
    public string Resolve(string? baseDirectory = null)
    {
        var overridePath = Environment.GetEnvironmentVariable("RENRILOR_BOOTSTRAP_EXE");
        // An override that does not exist is ignored silently, and the search falls through to the
        // next locations.
        if (!string.IsNullOrWhiteSpace(overridePath) && File.Exists(overridePath))
        {
            return Path.GetFullPath(overridePath);
        }

        // Look relative to the launcher's own base directory rather than relying on cwd.
        var appBase = baseDirectory ?? AppContext.BaseDirectory;
        var sameDir = Path.Combine(appBase, "RenriLor.GameBootstrap.exe");
        if (File.Exists(sameDir))
        {
            return Path.GetFullPath(sameDir);
        }

        // Dev workspace: assume workspace layout like
        //   .../RenriLor/game/TelteDor/bin/{Configuration}/net10.0/
        // and that bootstrap ships as
        //   .../RenriLor/game/RenriLor.GameBootstrap/bin/{Configuration}/net10.0/RenriLor.GameBootstrap.exe
        var bootstrapSameConfig = new[]
        {
            Path.Combine(appBase, "..", "..", "..", "..", "RenriLor.GameBootstrap", "bin", "Debug", "net10.0", "RenriLor.GameBootstrap.exe"),
            Path.Combine(appBase, "..", "..", "..", "..", "RenriLor.GameBootstrap", "bin", "Release", "net10.0", "RenriLor.GameBootstrap.exe")
        };

        foreach (var candidate in bootstrapSameConfig)
        {
            if (File.Exists(candidate))
            {
                return Path.GetFullPath(candidate);
            }
        }

        var candidatePaths = new[]
        {
            Path.Combine(appBase, "..", "net10.0", "RenriLor.GameBootstrap.exe")
        };

        foreach (var candidate in candidatePaths)
        {
            if (File.Exists(candidate))
            {
                return Path.GetFullPath(candidate);
            }
        }

        // Only reached when every candidate is missing; the message tells the user the override
        // variable name.
        throw new FileNotFoundException(
            $"RenriLor.GameBootstrap.exe not found. Looked in '{appBase}' and development sibling paths. Set RENRILOR_BOOTSTRAP_EXE to override.",
            "RenriLor.GameBootstrap.exe");
    }
}
