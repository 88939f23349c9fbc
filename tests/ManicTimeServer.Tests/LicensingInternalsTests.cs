using Xunit;

namespace ManicTimeServer.Tests;

public class LicensingInternalsTests
{
	[Theory]
	[InlineData(true)]
	[InlineData(false)]
	public void CryptoSettingsRoundTripThroughXml(bool encrypt)
	{
		var settings = new CryptoSettings { Name = "Company", Label = "Server", Priority = 2, Enabled = true, Category = SettingCategory.Custom, Locked = false };

		var read = new CryptoSettings();
		read.ReadXml(settings.ToXml(encrypt));

		Assert.Equal(("Company", encrypt ? "Server" : null, 2, true, SettingCategory.Custom, false),
			(read.Name, read.Label, read.Priority, read.Enabled, read.Category, read.Locked));
		Assert.Equal(settings.Data, read.Data);
		Assert.Equal(settings.Checksum, read.Checksum);
		Assert.Equal(settings.SigningKey.ExportParameters(false).Modulus, read.SigningKey.ExportParameters(false).Modulus);
		Assert.Equal(encrypt, !read.SigningKey.PublicOnly);
		Assert.True(read.SigningKey.VerifyData(read.Data, read.Checksum, System.Security.Cryptography.HashAlgorithmName.SHA256,
			System.Security.Cryptography.RSASignaturePadding.Pkcs1));
	}

	[Fact]
	public void CryptoSettingsRefuseBadPriorityAndUnknownElement()
	{
		Assert.Throws<ArgumentOutOfRangeException>(() => new CryptoSettings { Priority = 3 });
		Assert.Throws<InvalidOperationException>(() => new CryptoSettings().ReadXml("<authentication><userName>a</userName><other /></authentication>"));
	}

	[Fact]
	public void NewLabelMakesNewSigningKeyAndCredentials()
	{
		var settings = new CryptoSettings { Name = "Company", Label = "One" };
		var (key, data) = (settings.SigningKey, settings.Data);

		settings.Label = "Two";

		Assert.NotSame(key, settings.SigningKey);
		Assert.NotEqual(data, settings.Data);
	}

	[Fact]
	public void LookupDecoderDecodesByPlaceInAlphabet()
	{
		Assert.Equal([0, 1, 25, 26, 31], LookupDecoder.Decode("aBz27"));
		Assert.Null(LookupDecoder.Decode(null));
		Assert.Equal("value", Assert.Throws<ArgumentException>(() => LookupDecoder.Decode("ab1")).ParamName);
	}
}
