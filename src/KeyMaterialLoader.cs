internal static class KeyMaterialLoader
{
	private const string KeyText = "KEY_CIPHER_KEY_PLACEHOLDER";
	private const string XmlKeyBase64 = "XML_CIPHER_KEY_BASE64_PLACEHOLDER";
	private const string IvText = "KEY_CIPHER_IV_PLACEHOLDER";
	private const string XmlIvBase64 = "XML_CIPHER_IV_BASE64_PLACEHOLDER";

	internal static void InitializeKey()
	{
		var keyText = KeyText;
		KeyCipher.SetKey(keyText.Select(c => (byte)c).ToArray());
		XmlCipher.SetKey(Convert.FromBase64String(XmlKeyBase64));
	}

	internal static void InitializeIv()
	{
		var ivText = IvText;
		KeyCipher.SetIv(ivText.Select(c => (byte)c).ToArray());
		XmlCipher.SetIv(Convert.FromBase64String(XmlIvBase64));
	}
}
