using System.IO;

namespace TelteDor.Configuration;

public sealed class ClientRootLocator
{
    /// <summary>
    /// RENRILOR_CLIENT_ROOT wins when set; otherwise the launcher's own folder, since an installed
    /// client keeps element/elementclient.exe beside the launcher.
    /// </summary>
    public string Locate(string baseDirectory)
    {
        var configuredRoot = Environment.GetEnvironmentVariable("RENRILOR_CLIENT_ROOT");
        return Path.GetFullPath(string.IsNullOrWhiteSpace(configuredRoot) ? baseDirectory : configuredRoot);
    }
}
