namespace Server.Shell;

using Autofac;
using Microsoft.Extensions.Options;
using Oblatix.ManicTime.Server.AppInsights;
using Oblatix.ManicTime.Server.Authentication;
using Oblatix.ManicTime.Server.Authentication.ManicTime.Ropcg;
using Oblatix.ManicTime.Server.Paths;
using Oblatix.ManicTime.Server.Web;
using Oblatix.ManicTime.Shared.AppSettings;

public class Startup(IContainer container, GlobalAppSettings appSettings)
{
	public void ConfigureServices(IServiceCollection services)
	{
		services.AddMvc(options => options.Filters.Add<ExceptionStatusFilter>()).AddNewtonsoftJson();
		services.AddAuthentication(ServerAuthenticationSchemes.OAuth)
			.AddScheme<RopcgAuthenticationOptions, RopcgAuthenticationHandler>(ServerAuthenticationSchemes.OAuth, null);
		services.Configure<RopcgOptions>(options => options.TokenPath = "/api/token");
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
		app.UseMiddleware<RopcgResponseMiddleware>();
		app.UseMiddleware<RopcgMiddleware>();
		app.UseRouting();
		app.UseAuthentication();
		app.UseAuthorization();
		app.UseEndpoints(endpoints => endpoints.MapControllers());
	}
}
