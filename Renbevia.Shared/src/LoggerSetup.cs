/*
 * Applies shared Serilog defaults: a version property, warning-level floors for noisy namespaces,
 * the exclusion filters and log-context enrichment.
 */
using System.Reflection;
using Renbevia.Shared.Validation;
using Serilog;

namespace Renbevia.Shared;

public static class LoggerSetup
{
    public static LoggerConfiguration AddRenbeviaDefaults(this LoggerConfiguration loggerConfiguration)
    {
        // Falls back to "?" when there is no entry assembly or no version, so the property is
        // always present.
        var config = loggerConfiguration
            .Enrich.WithProperty("RenbeviaVersion", Assembly.GetEntryAssembly()?.GetName().Version?.ToString() ?? "?")
            .MinimumLevel.Override("Microsoft", Serilog.Events.LogEventLevel.Warning) // Hide "Request starting, request finished" messages from ASP.NET
            .MinimumLevel.Override("Azure.Messaging.ServiceBus", Serilog.Events.LogEventLevel.Warning)
            .MinimumLevel.Override("Azure.Storage.Queues", Serilog.Events.LogEventLevel.Warning);

        foreach (var message in LogMessageFilters.FilteredMessages)
        {
            // One exclusion filter is added per expression.
            config.Filter.ByExcluding(message);
        }

        return config.Enrich.FromLogContext();
    }
}
