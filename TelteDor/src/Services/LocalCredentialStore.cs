using System.IO;
using System.Text.Json;

namespace TelteDor.Services;

/// <summary>
/// Keeps the remembered sign-in as a JSON file, by default under LocalApplicationData/RenriLor.
/// </summary>
public sealed class LocalCredentialStore : ICredentialStore
{
    private readonly string filePath;

    public LocalCredentialStore(string? filePath = null)
    {
        this.filePath = filePath ?? Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "RenriLor",
            "credentials.json");
    }

    public async Task<SavedCredentials?> LoadCredentialsAsync()
    {
        if (!File.Exists(filePath))
        {
            return null;
        }

        await using var stream = File.OpenRead(filePath);
        return await JsonSerializer.DeserializeAsync<SavedCredentials>(stream).ConfigureAwait(false);
    }

    public async Task SaveCredentialsAsync(string refreshToken, string identifier, bool rememberMe)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(filePath))!);
        await using var stream = File.Create(filePath);
        await JsonSerializer.SerializeAsync(stream, new SavedCredentials(refreshToken, identifier, rememberMe, DateTimeOffset.UtcNow)).ConfigureAwait(false);
    }

    public Task ClearCredentialsAsync()
    {
        if (File.Exists(filePath))
        {
            File.Delete(filePath);
        }

        return Task.CompletedTask;
    }
}
