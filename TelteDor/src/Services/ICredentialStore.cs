namespace TelteDor.Services;

public interface ICredentialStore
{
    Task<SavedCredentials?> LoadCredentialsAsync();

    Task SaveCredentialsAsync(string refreshToken, string identifier, bool rememberMe);

    Task ClearCredentialsAsync();
}
