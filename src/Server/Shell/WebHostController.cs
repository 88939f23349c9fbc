namespace Server.Shell;

using System.Reflection;
using System.Runtime.InteropServices;
using Oblatix.ManicTime.Server;
using Oblatix.ManicTime.Server.Host.WindowsService;
using Oblatix.ManicTime.Server.Paths;
using Oblatix.ManicTime.Server.Web;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.ConsoleWriting;
using Oblatix.ManicTime.Shared.HelperServices;
using Oblatix.ManicTime.Shared.Logging;
using Oblatix.ManicTime.Shared.Logging.LogEntries;
using Oblatix.ManicTime.Shared.Profiling;
using Oblatix.ManicTime.Shared.Runtime;
using Oblatix.ManicTime.Shared.Screenshots;
using Oblatix.ManicTime.Shared.StartupServices;
using Oblatix.ManicTime.Shared.SystemInformation;
using Microsoft.Extensions.DependencyInjection;

public class WebHostController
{
	private readonly GlobalAppSettings _appSettings;
	private readonly FileLoggerWriter _fileLoggerWriter;
	private readonly Func<TimeSpan> _getAppTime;
	private readonly ServerRuntimeContext _runtimeContext;
	private IServiceProvider _serviceProvider;
	private IWebHost _webHost;
	private StartupServiceController _startupServiceController;

	public WebHostController(GlobalAppSettings appSettings,
		FileLoggerWriter fileLoggerWriter,
		Func<TimeSpan> getAppTime,
		ServerRuntimeContext runtimeContext)
	{
		_appSettings = appSettings;
		_fileLoggerWriter = fileLoggerWriter;
		_getAppTime = getAppTime;
		_runtimeContext = runtimeContext;
	}

	public void Stop(string reason)
	{
		try
		{
			using (Profiler.NewTask($"{nameof(WebHostController)}.{nameof(Stop)}"))
			{
				ExecuteAndLogError(() =>
				{
					if (_webHost == null)
					{
						ApplicationLog.WriteInfo($"Stopping server ({reason})...");
					}
					else
					{
						_webHost.Stop(reason);
					}
				});

				ExecuteAndLogError(() =>
				{
					if (_webHost is IDisposable disposableWebHost)
					{
						disposableWebHost.Dispose();
						_webHost = null;
					}
				});

				ExecuteAndLogError(() =>
				{
					var cts = new CancellationTokenSource();
					cts.CancelAfter(TimeSpan.FromMinutes(3));
					_startupServiceController?.StopAllServicesAsync(TimeSpan.FromMinutes(1), cts.Token).Wait(cts.Token);
				});
			}

			ExecuteAndLogError(() => ProfilerController.Stop(_getAppTime));
		}
		finally
		{
			ConsoleWriter.Info($"ManicTime Server {SystemInfo.Current.ApplicationVersionString} stopped.");
		}
	}

	private void ExecuteAndLogError(Action a)
	{
		try
		{
			a();
		}
		catch (Exception ex)
		{
			ApplicationLog.WriteError(ex);
		}
	}

	public string Initialize<TStartup>(ServerStartupArguments startupArguments, Assembly[] additionalControllerAssemblies, bool start)
		where TStartup : class
	{
		if (_serviceProvider != null)
		{
			throw new InvalidOperationException("Already initialized.");
		}

		if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
		{
			WindowsServiceHelper.Initialize(_appSettings);
		}

		FileServer.Initialize(_appSettings);
		var settings = _appSettings.GetSnapshot();

		EnsureDirectoryExists(settings.DataDir());
		EnsureDirectoryExists(settings.LogsDir());

		try
		{
			#region Console messages

			ConsoleWriter.Info($"ManicTime Server {SystemInfo.Current.ApplicationVersionString} started.");

			#endregion

			#region Startup services

			StorageConfigurationStartupService.DefaultProviderName = "SQLite";
			ScreenshotStorageConfigurationService.DefaultProviderName = "LocalDisk";

			#endregion

			_serviceProvider = AutofacConfiguratorFactory.Create(_appSettings, startupArguments, _runtimeContext).Configure();
			_startupServiceController = _serviceProvider.GetRequiredService<StartupServiceController>();
			_webHost = _serviceProvider.GetRequiredService<IWebHost>();
			_webHost.Initialize<TStartup>(additionalControllerAssemblies, _fileLoggerWriter);

			return start && _webHost.Start() ? _webHost.Url : null;
		}
		finally
		{
			ApplicationLog.WriteInfo($"Interactive: {Environment.UserInteractive}");
			ApplicationLog.WriteInfo($"Host environment type: {HostEnvironment.Type}");

			if (settings.MinActivityDate().HasValue)
			{
				ApplicationLog.WriteInfo("Minimum activity date: {0}",
					settings.MinActivityDate().Value.ToString("yyyy-MM-dd", System.Globalization.CultureInfo.InvariantCulture));
			}
		}
	}

	public void Shutdown()
	{
		ApplicationLog.WriteInfo(new ApplicationStopLogEntry());
	}

	private static void EnsureDirectoryExists(string path)
	{
		if (!Directory.Exists(path))
		{
			ConsoleWriter.Info($"Creating directory: {path}");
			Directory.CreateDirectory(path);
		}
	}
}
