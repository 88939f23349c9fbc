/*
 * Sets up Application Insights sampling at startup from bound settings. When a percentage from 0
 * to 100 is configured, it first adds the extended processor if category or severity exclusions
 * exist, so that processor sees items before the standard sampling processor. It then adds
 * sampling with any excluded types, builds the chain and logs the settings as JSON. Otherwise the
 * telemetry pipeline is left as it was.
 */
using Oblatix.ManicTime.Shared;
using Microsoft.ApplicationInsights;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.ApplicationInsights.Extensibility;
using Microsoft.ApplicationInsights.Extensibility.Implementation;
using Microsoft.Extensions.Options;

namespace Oblatix.ManicTime.Server.AppInsights;

public static class AppInsightsConfigurationExtensions
{
    public static IApplicationBuilder ConfigureAppInsights(this IApplicationBuilder app)
    {
        var samplingSettings = app.ApplicationServices.GetService<IOptions<AppInsightsSamplingSettings>>()!.Value;

        // A null percentage also fails this pattern, so unset settings leave sampling off, and so
        // do values such as -1 or 150.
        if (samplingSettings.Percentage is >= 0 and <= 100)
        {
            var telemetryProcessorChainBuilder = app.ApplicationServices.GetService<TelemetryConfiguration>()!
                .DefaultTelemetrySink.TelemetryProcessorChainBuilder;

            if (samplingSettings.ExcludedCategories != null || samplingSettings.ExcludedMinSeverityLevel.HasValue)
            {
                telemetryProcessorChainBuilder.Use(next => new ExtendedSamplingTelemetryProcessor(
                    next,
                    samplingSettings.ExcludedCategories,
                    samplingSettings.ExcludedMinSeverityLevel
                ));
            }

            // The type array is joined with commas into the single string UseSampling accepts, so
            // ["Request","Exception"] becomes "Request,Exception".
            string? excludedTypes =
                samplingSettings.ExcludedTypes == null ? null : string.Join(",", samplingSettings.ExcludedTypes);

            telemetryProcessorChainBuilder.UseSampling(samplingSettings.Percentage.Value, excludedTypes: excludedTypes);

            // Build turns the registered processors into the active chain, so it must come after
            // every Use call above.
            telemetryProcessorChainBuilder.Build();

            var logger = app.ApplicationServices.GetService<ILoggerFactory>()!
                .CreateLogger(typeof(AppInsightsConfigurationExtensions).FullName!);

            logger.LogInformation("Sampling enabled: " + samplingSettings.ToJson());
        }

        return app;
    }
}
