namespace Oblatix.ManicTime.Shared.AppSettings;

public interface IGlobalAppSettingsSnapshot
{
	string Directory { get; }

	T Get<T>(string key);
}
