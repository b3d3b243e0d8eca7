/*
 * Checks a client root and returns the game executable and its working directory. The layout is
 * fixed: the executable is elementclient.exe inside the element folder under the root. Checks run
 * in a fixed order: the root is not blank, exists, and is not a reparse point. The executable path
 * must stay under the root. The element folder must exist and must not be a reparse point.
 * Finally, the executable must exist and must not be a reparse point. The first failing check
 * throws.
 */
using TelteDor.Models;
using System.IO;

namespace TelteDor.Services;

public sealed class GameExecutableResolver
{
    /// <summary>
    /// The first entry doubles as the working directory; the whole array is joined to give the
    /// executable path.
    /// </summary>
    private static readonly string[] ExpectedPath = ["element", "elementclient.exe"];

    public GameLaunchTarget Resolve(string clientRoot)
    {
        if (string.IsNullOrWhiteSpace(clientRoot))
        {
            throw new ArgumentException("A kliens gyökérkönyvtára nincs beállítva.", nameof(clientRoot));
        }

        string full = Path.GetFullPath(clientRoot);
        if (!Directory.Exists(full))
        {
            throw new DirectoryNotFoundException($"A kliens könyvtára nem található: {full}");
        }

        EnsureNotReparsePoint(full);
        string elementDir = Path.GetFullPath(Path.Combine(full, ExpectedPath[0]));
        // GetFullPath normalises any ".." segments before the containment check compares the
        // result against the root.
        string exe = Path.GetFullPath(Path.Combine(full, Path.Combine(ExpectedPath)));
        EnsureContained(full, exe);

        if (!Directory.Exists(elementDir))
        {
            throw new DirectoryNotFoundException($"Az element könyvtár nem található: {elementDir}");
        }

        EnsureNotReparsePoint(elementDir);

        if (!File.Exists(exe))
        {
            throw new FileNotFoundException("Az elementclient.exe nem található.", exe);
        }

        EnsureNotReparsePoint(exe);
        return new GameLaunchTarget(exe, elementDir);
    }

    /// <summary>
    /// Works on the relative path from root to candidate. With root C:\Game and candidate
    /// C:\Other\x.exe the relative path is "..\Other\x.exe", which is rejected; a candidate on
    /// another drive yields a rooted path, which is also rejected.
    /// </summary>
    private static void EnsureContained(string root, string candidate)
    {
        string relative = Path.GetRelativePath(root, candidate);
        if (
            Path.IsPathRooted(relative)
            || relative.Equals("..", StringComparison.Ordinal)
            || relative.StartsWith($"..{Path.DirectorySeparatorChar}", StringComparison.Ordinal))
        {
            throw new InvalidOperationException("A játék futtatható állománya a kliensgyökéren kívülre mutat.");
        }
    }

    /// <summary>
    /// File.GetAttributes throws when the path is missing, so every caller checks for existence
    /// before calling this.
    /// </summary>
    private static void EnsureNotReparsePoint(string path)
    {
        var attributes = File.GetAttributes(path);
        if ((attributes & FileAttributes.ReparsePoint) != 0)
        {
            throw new InvalidOperationException($"Reparse point nem használható játékindítási útvonalként: {path}");
        }
    }
}
