/*
 * A telemetry processor that runs ahead of sampling and marks chosen items with SamplingPercentage
 * 100. An item is chosen when it supports sampling and either is a trace at or above the
 * configured severity or has a CategoryName property starting with a configured prefix. Every
 * item, marked or not, is then passed to the next processor.
 */
using Oblatix.ManicTime.Shared.Helpers;
using Microsoft.ApplicationInsights.Channel;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.ApplicationInsights.Extensibility;
using System;

namespace Oblatix.ManicTime.Server.AppInsights;

public class ExtendedSamplingTelemetryProcessor : ITelemetryProcessor
{
    private readonly ITelemetryProcessor _next;
    private readonly string[]? _excludedCategories;
    private readonly SeverityLevel? _excludedMinSeverityLevel;

    public ExtendedSamplingTelemetryProcessor(ITelemetryProcessor next, string[]? excludedCategories, SeverityLevel? excludedMinSeverityLevel)
    {
        // A null next throws here. Either exclusion may be null, which turns that check off.
        _next = next ?? throw new ArgumentNullException(nameof(next));
        _excludedCategories = excludedCategories;
        _excludedMinSeverityLevel = excludedMinSeverityLevel;
    }

    public void Process(ITelemetry telemetry)
    {
        if (telemetry is ISupportSampling supportSamplingTelemetry)
        {
            if (IsExcludedSeverityLevel(telemetry) || IsExcludedCategory(telemetry))
            {
                supportSamplingTelemetry.SamplingPercentage = 100;
            }
        }

        // Forwarding happens for every item, so this processor never drops telemetry.
        _next.Process(telemetry);
    }

    private bool IsExcludedSeverityLevel(ITelemetry telemetry)
    {
        if (_excludedMinSeverityLevel != null && telemetry is TraceTelemetry traceTelemetry)
        {
            // The comparison follows enum order, so with Warning configured, Warning, Error and
            // Critical traces match. A trace whose level is null never matches, because a lifted
            // comparison with null is false.
            return traceTelemetry.SeverityLevel >= _excludedMinSeverityLevel;
        }

        return false;
    }

    private bool IsExcludedCategory(ITelemetry telemetry)
    {
        if (_excludedCategories != null && _excludedCategories.Any() && telemetry is ISupportProperties supportPropertiesTelemetry)
        {
            if (supportPropertiesTelemetry.Properties.TryGetValue("CategoryName", out string? category) && !string.IsNullOrWhiteSpace(category))
            {
                // The prefix match ignores case, so the exclusion "Microsoft" matches the category
                // "microsoft.AspNetCore.Hosting". A missing or blank category never reaches this
                // check.
                return _excludedCategories.Any(c => category.StartsWith(c, StringComparison.OrdinalIgnoreCase));
            }
        }

        return false;
    }
}
