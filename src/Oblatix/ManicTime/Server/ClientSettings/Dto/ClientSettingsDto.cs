namespace Oblatix.ManicTime.Server.ClientSettings.Dto;

using Oblatix.ManicTime.Shared.AppSettings;

public class ClientSettingsDto
{
	public LicensingDto Licensing { get; set; } = new();
}

public class LicensingDto
{
	public string License { get; set; }
}

public class ClientSettingsScopes(IGlobalAppSettingsSnapshot settings)
{
	public const string GlobalKey = "clientSettings.global";

	public ClientSettingsDto DeserializeGlobal()
	{
		return settings.Get<ClientSettingsDto>(GlobalKey) ?? new ClientSettingsDto();
	}
}

public static class ClientSettingsExtensions
{
	public static ClientSettingsScopes GetClientSettings(this IGlobalAppSettingsSnapshot settings)
	{
		return new ClientSettingsScopes(settings);
	}
}
