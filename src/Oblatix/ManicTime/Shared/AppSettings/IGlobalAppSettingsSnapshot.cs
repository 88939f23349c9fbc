namespace Oblatix.ManicTime.Shared.AppSettings;

public interface IGlobalAppSettingsSnapshot
{
	/// <summary>The folder of the settings file; relative paths in the settings start there.</summary>
	string Directory { get; }

	/// <summary>The value under a dotted key such as "screenshots.enabled", or the default when it is not set.</summary>
	T Get<T>(string key);
}
