namespace Server.Shell;

using Autofac;
using Microsoft.Extensions.Options;
using Oblatix.ManicTime.Server.AppInsights;
using Oblatix.ManicTime.Server.Paths;
using Oblatix.ManicTime.Shared.AppSettings;

public class Startup(IContainer container, GlobalAppSettings appSettings)
{
	public void ConfigureServices(IServiceCollection services)
	{
		services.AddMvc().AddNewtonsoftJson();
		services.UseAutofacKeyRepository(container);

		services.AddApplicationInsightsTelemetry(options =>
		{
			// no connection string: telemetry goes nowhere, and nothing asks the cloud for instance metadata
			options.EnableAzureInstanceMetadataTelemetryModule = false;
			options.EnableQuickPulseMetricStream = false;
		});
		services.AddSingleton(Options.Create(
			appSettings.GetSnapshot().Get<AppInsightsSamplingSettings>("appInsights.sampling") ?? new AppInsightsSamplingSettings()));
	}

	public virtual void Configure(IApplicationBuilder app)
	{
		app.ConfigureAppInsights();
		app.UseServerFiles();
		app.UseRouting();
		app.UseEndpoints(endpoints => endpoints.MapControllers());
	}
}
