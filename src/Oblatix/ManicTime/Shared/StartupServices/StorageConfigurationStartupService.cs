namespace Oblatix.ManicTime.Shared.StartupServices;

using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Storage;

public class StorageConfigurationStartupService(GlobalAppSettings appSettings, SqliteRecordStore store) : IStartupService
{
	public static string DefaultProviderName { get; set; }

	public Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
	{
		var settings = appSettings.GetSnapshot();
		var providerName = settings.Get<string>("storage.provider") ?? DefaultProviderName;
		if (providerName != "SQLite")
		{
			throw new NotSupportedException($"Storage provider {providerName} is not supported.");
		}

		store.Open(Path.Combine(settings.DataDir(), "ManicTimeServer.db"));
		return Task.FromResult(StartupServiceStartResult.Success);
	}

	public Task StopAsync(CancellationToken cancellationToken)
	{
		Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
		return Task.CompletedTask;
	}
}
