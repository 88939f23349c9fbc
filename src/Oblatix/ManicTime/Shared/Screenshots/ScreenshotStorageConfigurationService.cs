namespace Oblatix.ManicTime.Shared.Screenshots;

using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Screenshots.Settings;
using Oblatix.ManicTime.Shared.StartupServices;

public class ScreenshotStorageConfigurationService(GlobalAppSettings appSettings) : IStartupService
{
	public static string DefaultProviderName { get; set; }

	public Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
	{
		var settings = appSettings.GetSnapshot();
		var screenshotsSettings = settings.GetScreenshotsSettings();
		var providerName = screenshotsSettings.StorageProvider ?? DefaultProviderName;
		if (providerName != "LocalDisk")
		{
			throw new NotSupportedException($"Screenshot storage provider {providerName} is not supported.");
		}

		Directory.CreateDirectory(Path.GetFullPath(screenshotsSettings.Dir ?? Path.Combine(settings.DataDir(), "Screenshots"), settings.Directory));
		return Task.FromResult(StartupServiceStartResult.Success);
	}

	public Task StopAsync(CancellationToken cancellationToken)
	{
		return Task.CompletedTask;
	}
}
