internal static class KeyMaterialLoader
{
	private const string KeyText = "oos4CivITaXhHxQOuh5WPUpo";
	private const string XmlKeyBase64 = "jm+Q62MHF8RhxsVlly2AgswGoNjJATAjx9AkJd0O00s=";
	private const string IvText = "gsKq0ADc";
	private const string XmlIvBase64 = "uLomTEr0g6PutdCreUcSEQ==";

	internal static void InitializeKey()
	{
		KeyCipher.SetKey(KeyText.Select(c => (byte)c).ToArray());
		XmlCipher.SetKey(Convert.FromBase64String(XmlKeyBase64));
	}

	internal static void InitializeIv()
	{
		KeyCipher.SetIv(IvText.Select(c => (byte)c).ToArray());
		XmlCipher.SetIv(Convert.FromBase64String(XmlIvBase64));
	}
}
