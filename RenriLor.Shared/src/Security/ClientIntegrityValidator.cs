using System.Security.Cryptography;
using System.Text.Json;

namespace RenriLor.Security;

public sealed record IntegrityViolation(string RelativePath, string Reason);

public sealed record ClientIntegrityResult(IReadOnlyList<IntegrityViolation> Violations)
{
    public bool IsSuccess => Violations.Count == 0;
}

/// <summary>
/// Checks the client against integrity.json in its root: a map of relative path to SHA-256 hex.
/// Each listed file that is missing or whose hash differs is a violation, and so is a missing
/// manifest.
/// </summary>
public sealed class ClientIntegrityValidator
{
    public const string ManifestFileName = "integrity.json";

    public async Task<ClientIntegrityResult> ValidateAsync(string clientRoot, CancellationToken cancellationToken = default)
    {
        var manifestPath = Path.Combine(clientRoot, ManifestFileName);
        if (!File.Exists(manifestPath))
        {
            return new ClientIntegrityResult([new IntegrityViolation(ManifestFileName, "missing")]);
        }

        Dictionary<string, string>? manifest;
        await using (var stream = File.OpenRead(manifestPath))
        {
            manifest = await JsonSerializer.DeserializeAsync<Dictionary<string, string>>(stream, cancellationToken: cancellationToken).ConfigureAwait(false);
        }

        var violations = new List<IntegrityViolation>();
        foreach (var (relativePath, expectedHash) in manifest ?? [])
        {
            var file = Path.Combine(clientRoot, relativePath);
            if (!File.Exists(file))
            {
                violations.Add(new IntegrityViolation(relativePath, "missing"));
                continue;
            }

            await using var content = File.OpenRead(file);
            var actualHash = Convert.ToHexString(await SHA256.HashDataAsync(content, cancellationToken).ConfigureAwait(false));
            if (!actualHash.Equals(expectedHash, StringComparison.OrdinalIgnoreCase))
            {
                violations.Add(new IntegrityViolation(relativePath, "hash mismatch"));
            }
        }

        return new ClientIntegrityResult(violations);
    }
}
