/*
 * Hashes a license key's UTF-8 bytes with MD5 and returns the digest as Base64 text.
 */
using System.Security.Cryptography;
using System.Text;

namespace Oblatix.ManicTime.Server.Licensing;

public static class LicenseKeyHashGenerator
{
    private static readonly HashAlgorithm HashAlgorithm = MD5.Create();

    public static string GenerateHash(string licenseKey)
    {
        byte[] licenseKeyBytes = Encoding.UTF8.GetBytes(licenseKey);
        // The 16-byte MD5 digest always encodes to a 24-character Base64 string.
        return Convert.ToBase64String(HashAlgorithm.ComputeHash(licenseKeyBytes));
    }
}
