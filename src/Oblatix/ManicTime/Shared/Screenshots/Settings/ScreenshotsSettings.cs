namespace Oblatix.ManicTime.Shared.Screenshots.Settings;

using Oblatix.ManicTime.Shared.AppSettings;

public record ScreenshotsSettings(bool Enabled, string Dir, string StorageProvider, int? KeepDays, bool KeepDaysEnabled);

public static class ScreenshotsSettingsExtensions
{
	public static ScreenshotsSettings GetScreenshotsSettings(this IGlobalAppSettingsSnapshot settings)
	{
		return settings.Get<ScreenshotsSettings>("screenshots") ?? new ScreenshotsSettings(false, null, null, null, false);
	}

	public static void SetScreenshotsSettings(this IGlobalAppSettingsUpdater updater, ScreenshotsSettings screenshotsSettings)
	{
		updater.Set("screenshots", screenshotsSettings);
	}

	public static void SetScreenshotsEnabled(this IGlobalAppSettingsUpdater updater, bool enabled)
	{
		updater.Set("screenshots", updater.GetScreenshotsSettings() with { Enabled = enabled });
	}
}
