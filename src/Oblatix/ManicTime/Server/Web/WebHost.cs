namespace Oblatix.ManicTime.Server.Web;

using System.Reflection;
using Autofac;
using Autofac.Extensions.DependencyInjection;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Mvc.ApplicationParts;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.ConsoleWriting;
using Oblatix.ManicTime.Shared.Logging;
using Oblatix.ManicTime.Shared.StartupServices;

public class WebHost(ILifetimeScope lifetimeScope, GlobalAppSettings appSettings, StartupServiceController startupServiceController)
	: IWebHost, IDisposable
{
	private IHost _host;

	public string Url => _host?.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>()?.Addresses.FirstOrDefault();

	public void Initialize<TStartup>(Assembly[] additionalControllerAssemblies, FileLoggerWriter fileLoggerWriter) where TStartup : class
	{
		lifetimeScope.Resolve<ILoggerFactory>().AddProvider(fileLoggerWriter);

		_host = new HostBuilder()
			.UseServiceProviderFactory(new AutofacChildLifetimeScopeServiceProviderFactory(lifetimeScope))
			.ConfigureLogging(logging => logging.ClearProviders().AddProvider(fileLoggerWriter))
			.ConfigureWebHost(webHost => webHost
				.UseKestrel()
				.UseUrls(appSettings.GetSnapshot().Url())
				.UseStartup(_ => ActivatorUtilities.CreateInstance<TStartup>(lifetimeScope.Resolve<IServiceProvider>()))
				.ConfigureServices(services => services.AddMvcCore().ConfigureApplicationPartManager(manager =>
				{
					foreach (var assembly in additionalControllerAssemblies)
					{
						manager.ApplicationParts.Add(new AssemblyPart(assembly));
					}
				})))
			.Build();
	}

	public bool Start()
	{
		try
		{
			startupServiceController.StartAllServicesAsync(CancellationToken.None).GetAwaiter().GetResult();
			_host.Start();
			ApplicationLog.WriteInfo("Listening at {0}", Url);
			return true;
		}
		catch (Exception ex)
		{
			ApplicationLog.WriteError(ex);
			ConsoleWriter.Error(ex.Message);
			return false;
		}
	}

	public void Stop(string reason)
	{
		ApplicationLog.WriteInfo($"Stopping server ({reason})...");
		_host?.StopAsync(TimeSpan.FromSeconds(30)).GetAwaiter().GetResult();
	}

	public void Dispose()
	{
		_host?.Dispose();
		_host = null;
	}
}
