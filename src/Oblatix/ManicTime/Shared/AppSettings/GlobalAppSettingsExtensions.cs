namespace Oblatix.ManicTime.Shared.AppSettings;

public static class GlobalAppSettingsExtensions
{
	public static string DataDir(this IGlobalAppSettingsSnapshot settings)
	{
		return Path.GetFullPath(Path.Combine(settings.Directory, settings.Get<string>("dataDir") ?? "Data"));
	}

	public static string LogsDir(this IGlobalAppSettingsSnapshot settings)
	{
		return Path.GetFullPath(Path.Combine(settings.Directory, settings.Get<string>("logsDir") ?? "Logs"));
	}

	public static string Url(this IGlobalAppSettingsSnapshot settings)
	{
		return settings.Get<string>("url") ?? "http://localhost:8080";
	}

	public static DateTime? MinActivityDate(this IGlobalAppSettingsSnapshot settings)
	{
		return settings.Get<DateTime?>("minActivityDate");
	}

	public static string AuthenticationType(this IGlobalAppSettingsSnapshot settings)
	{
		return settings.Get<string>("authenticationType") ?? "ManicTime";
	}

	public static bool MultitenancyEnabled(this IGlobalAppSettingsSnapshot settings)
	{
		return settings.Get<bool>("multitenancy.enabled");
	}

	public static void SetUsersCanSeeOtherUsersLeaves(this IGlobalAppSettingsUpdater updater, bool enabled)
	{
		updater.Set("leaves.usersCanSeeOtherUsersLeaves", enabled);
	}

	public static List<CustomWorkTimeSettings> GetWorkTimeCustomWorkTime(this IGlobalAppSettingsSnapshot settings)
	{
		return settings.Get<List<CustomWorkTimeSettings>>("workTime.customWorkTime") ?? [];
	}

	public static void SetWorkTimeCustomWorkTime(this IGlobalAppSettingsUpdater updater, List<CustomWorkTimeSettings> customWorkTimes)
	{
		updater.Set("workTime.customWorkTime", customWorkTimes);
	}
}

public record CustomWorkTimeSettings(int UserId)
{
	[Newtonsoft.Json.JsonExtensionData]
	public IDictionary<string, Newtonsoft.Json.Linq.JToken> Values { get; init; }
}
