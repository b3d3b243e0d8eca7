/*
 * Immutable record of a refresh token, an identifier, a remember-me flag, and a save time.
 */
namespace TelteDor.Services;

public sealed record SavedCredentials(
    string RefreshToken,
    string Identifier,
    bool RememberMe,
    DateTimeOffset SavedAt);
