using System.Security.Cryptography;
using System.Text;

namespace RenriLor.Protocol;

public static class ExclusiveProtocolFraming
{
    /// <summary>
    /// HMAC-SHA256 keyed with the session token over "clientNonce:serverNonce:sessionChallenge",
    /// as uppercase hex; it proves the token without sending it.
    /// </summary>
    public static string ComputeClientDigest(string token, string clientNonce, string serverNonce, string sessionChallenge)
    {
        var message = Encoding.UTF8.GetBytes($"{clientNonce}:{serverNonce}:{sessionChallenge}");
        return Convert.ToHexString(HMACSHA256.HashData(Encoding.UTF8.GetBytes(token), message));
    }
}
