using System.Security.Cryptography;
using System.Text;

internal static class KeyProvider
{
    internal static void GenerateKeyCredentials(CryptoSettings settings)
    {
        var data = Encoding.UTF8.GetBytes($"{settings.Name}|{settings.Label}|{settings.Priority}");
        settings.Data = data;
        settings.Checksum = settings.SigningKey.SignData(data, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
    }
}
