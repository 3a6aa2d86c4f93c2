/*
 * Filters Application Insights telemetry before it reaches the next processor in the chain.
 * Process calls the static ShouldSend, which checks the telemetry kind. Successful requests with
 * listed names are dropped. Traces whose message matches a compiled Serilog filter expression from
 * LogMessageFilters are dropped. Successful dependencies whose name or target contains a listed
 * fragment are dropped, and lease targets are dropped whatever the outcome. Any other telemetry
 * passes, and all instances share the static lists.
 */
using Microsoft.ApplicationInsights.Channel;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.ApplicationInsights.Extensibility;

namespace Renbevia.Shared;

public class AppInsightsLoggingFilter : ITelemetryProcessor
{
    private ITelemetryProcessor Next { get; }

    public AppInsightsLoggingFilter(ITelemetryProcessor next) =>
        Next = next;

    public void Process(ITelemetry item)
    {
        // Dropping works by not calling Next, so the item never reaches later processors or the
        // channel.
        if (!ShouldSend(item))
        {
            return;
        }

        Next.Process(item);
    }

    public static bool ShouldSend(ITelemetry item)
    {
        bool ShouldSendRequest(RequestTelemetry request)
        {
            // A failed request, or one whose Success is null, is always sent, so a failing
            // "HealthCheck" still appears.
            if (request.Success is not true)
                return true;

            // Names must match whole, ignoring case: "healthcheck" matches, but "HealthCheckV2"
            // does not.
            var isExcluded = s_excludedRequests.Any(requestName =>
                request.Name.Equals(requestName, StringComparison.OrdinalIgnoreCase));

            if (isExcluded)
                return false;

            return true;
        }

        bool ShouldSendTrace(TraceTelemetry trace)
        {
            foreach (var filterExpression in s_filterExpressions)
            {
                // A null or unmapped severity is evaluated as Information.
                var logEventLevel = ToSeverityLevel(trace.SeverityLevel);
                var result = filterExpression(new(item.Timestamp, logEventLevel ?? Serilog.Events.LogEventLevel.Information, null, new(trace.Message, [new Serilog.Parsing.TextToken(trace.Message)]), []));

                // Only a boolean true result excludes the trace; an undefined or non-boolean
                // result keeps it.
                if (result is Serilog.Events.ScalarValue { Value: true })
                {
                    return false;
                }
            }

            return true;
        }

        bool ShouldSendDependency(DependencyTelemetry dependency)
        {
            // Dependency names match as substrings, so "QueueClient.SendMessage" also excludes
            // "QueueClient.SendMessageAsync" when it succeeds.
            var isExcludeDependencyName = dependency.Success is true &&
                                          s_successExcludedDependencyNames.Any(name =>
                                              dependency.Name.Contains(name,
                                                  StringComparison.OrdinalIgnoreCase));

            if (isExcludeDependencyName)
                return false;

            // With a null target, only the name check above can exclude the dependency.
            if (dependency.Target is not null)
            {
                // For example, a successful call to "acct.blob.core.windows.net" is dropped, but a
                // failed one is kept.
                var isExcludeDependencyTargetBasedOnSuccess = dependency.Success is true &&
                                                              s_successExcludedDependencyTargets
                                                                  .Any(target =>
                                                                      dependency.Target.Contains(
                                                                          target,
                                                                          StringComparison.OrdinalIgnoreCase));

                if (
                    isExcludeDependencyTargetBasedOnSuccess
                )
                    return false;

                // Lease targets are dropped even when Success is false or null.
                var isExcludedDependencyTargetAlways =
                    s_alwaysExcludedDependencyTargets.Any(target =>
                        dependency.Target.Contains(target,
                            StringComparison.OrdinalIgnoreCase));

                if (isExcludedDependencyTargetAlways) return false;
            }

            return true;
        }

        return item switch
        {
            TraceTelemetry trace => ShouldSendTrace(trace),
            RequestTelemetry request => ShouldSendRequest(request),
            DependencyTelemetry dependency => ShouldSendDependency(dependency),
            _ => true,
        };
    }

    /// <summary>
    /// Critical maps to Fatal; a null severity, or one not listed here, gives null.
    /// </summary>
    private static Serilog.Events.LogEventLevel?
        ToSeverityLevel(SeverityLevel? logEventLevel) =>
        logEventLevel switch
        {
            SeverityLevel.Verbose => Serilog.Events.LogEventLevel.Verbose,
            SeverityLevel.Information => Serilog.Events.LogEventLevel.Information,
            SeverityLevel.Warning => Serilog.Events.LogEventLevel.Warning,
            SeverityLevel.Error => Serilog.Events.LogEventLevel.Error,
            SeverityLevel.Critical => Serilog.Events.LogEventLevel.Fatal,
            _ => null
        };

    /// <summary>
    /// These are compiled once, when the type initializes. A malformed expression makes Compile
    /// throw, which surfaces as a type initialization failure.
    /// </summary>
    private static readonly List<Serilog.Expressions.CompiledExpression> s_filterExpressions =
        [.. LogMessageFilters.FilteredMessages.Select(x => Serilog.Expressions.SerilogExpression.Compile(x))];

    /// <summary>
    /// These are compared as substrings of the dependency name, and only for successful calls.
    /// </summary>
    private static readonly string[] s_successExcludedDependencyNames = new[]
    {
        "QueueClient.ReceiveMessages",
        "QueueClient.SendMessage",
        "QueueClient.DeleteMessage",
        "QueueClient.DeleteIfNotExists",
        "QueueClient.CreateIfNotExists",
        "BlobClient.Upload",
        "BlobBaseClient.Download",
        "BlobContainerClient.CreateIfNotExists",
        "BlobLeaseClient.Acquire",
        "TableClient.DeleteEntity",
        "TableClient.Query",
        "TableClient.UpdateEntity",
        "TableClient.UpsertEntity",
        "TableClient.CreateIfNotExistsEntity",
        "TableClient.CreateIfNotExists",
        "ServiceBusReceiver.Receive"
    };

    /// <summary>
    /// These host suffixes are compared against the dependency target, and only for successful
    /// calls.
    /// </summary>
    private static readonly string[] s_successExcludedDependencyTargets = new[]
    {
        ".database.windows.net",
        ".blob.core.windows.net",
        ".table.core.windows.net",
        ".queue.core.windows.net",
        ".servicebus.windows.net",
        ".documents.azure.com"
    };

    /// <summary>
    /// These are compared against the target, not the name, whatever the result of the call.
    /// </summary>
    private static readonly string[] s_alwaysExcludedDependencyTargets = new[]
    {
        "Blob.AcquireLease",
        "BlobLeaseClient.Acquire"
    };

    /// <summary>
    /// These are compared against the whole request name, and only for successful requests.
    /// </summary>
    private static readonly string[] s_excludedRequests = new[]
    {
        "Deprecated_GetChange",
        "GetChange",
        "Deprecated_AddChange",
        "AddChange",
        "HealthCheck",
        "POST LiveAttribute/SubmitLiveAttributesById",
        "POST SignalRDataChanges/SendNotification",
        "ServiceBus_SendPetriEventNotification"
    };

}
