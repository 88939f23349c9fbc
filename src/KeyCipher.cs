using System.Security.Cryptography;
using System.Text;

internal static class KeyCipher
{
	private static Func<byte[]> getKeyFunc;
	private static Func<byte[]> getIVFunc;

	internal static void SetKey(byte[] key)
	{
		getKeyFunc = () => key;
	}

	internal static void SetIv(byte[] iv)
	{
		getIVFunc = () => iv;
	}

	internal static string EncryptText(string encodedText)
	{
		CheckInteglityOfSecurityAlgorithmProperties();

		using var cryptoServiceProvider = TripleDES.Create();
		using var encryptor = cryptoServiceProvider.CreateEncryptor(getKeyFunc(), getIVFunc());
		var bytesToEncrypt = Encoding.UTF8.GetBytes(encodedText);
		var encryptedBytes = encryptor.TransformFinalBlock(bytesToEncrypt, 0, bytesToEncrypt.Length);

		return Convert.ToBase64String(encryptedBytes);
	}

	internal static string DecryptText(string encryptedText)
	{
		CheckInteglityOfSecurityAlgorithmProperties();

		using var cryptoServiceProvider = TripleDES.Create();
		using var decryptor = cryptoServiceProvider.CreateDecryptor(getKeyFunc(), getIVFunc());

		var bytesToDecrypt = Convert.FromBase64String(encryptedText);
		var decryptedBytes = decryptor.TransformFinalBlock(bytesToDecrypt, 0, bytesToDecrypt.Length);
		var decodedText = Encoding.UTF8.GetString(decryptedBytes);

		return decodedText;
	}

	private static void CheckInteglityOfSecurityAlgorithmProperties()
	{
		if (getKeyFunc == null || getIVFunc == null)
		{
			throw new InvalidOperationException("Key & symmetric algorithm initialization vector IV must be set.");
		}
	}
}
