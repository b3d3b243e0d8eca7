using RenriLor.Security;

namespace RenriLor.Tests;

public class ClientIntegrityValidatorTests
{
    [Fact]
    public async Task MissingManifest_AndMissingListedFile_AreViolations()
    {
        var root = Directory.CreateTempSubdirectory("renrilor-integrity-").FullName;
        var validator = new ClientIntegrityValidator();

        Assert.Equal([new IntegrityViolation("integrity.json", "missing")], (await validator.ValidateAsync(root)).Violations);

        File.WriteAllText(Path.Combine(root, "integrity.json"), """{ "element/elementclient.exe": "00" }""");
        var result = await validator.ValidateAsync(root);
        Assert.False(result.IsSuccess);
        Assert.Equal([new IntegrityViolation("element/elementclient.exe", "missing")], result.Violations);

        Directory.Delete(root, true);
    }
}
