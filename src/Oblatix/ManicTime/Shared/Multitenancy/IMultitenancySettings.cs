namespace Oblatix.ManicTime.Shared.Multitenancy;

using Oblatix.ManicTime.Shared.AppSettings;

public interface IMultitenancySettings
{
	bool Enabled { get; }
}

public class MultitenancySettings(GlobalAppSettings appSettings) : IMultitenancySettings
{
	public bool Enabled => appSettings.GetSnapshot().MultitenancyEnabled();
}
