using System.Security.Cryptography;
using System.Text;

namespace MuLauncher.Core.Utilities
{
    /// <summary>
    /// HMAC-SHA256 signature of the compact manifest JSON, as lowercase hex. The admin signs with
    /// it and the client checks a downloaded manifest by computing it again.
    /// </summary>
    public static class ManifestSecurity
    {
        private static readonly byte[] SigningKey = Encoding.UTF8.GetBytes("MuLauncher.UpdateManifest.v1");

        public static string ComputeSignature(string compactManifestJson)
        {
            var hash = HMACSHA256.HashData(SigningKey, Encoding.UTF8.GetBytes(compactManifestJson));
            return Convert.ToHexString(hash).ToLowerInvariant();
        }
    }
}
