using Microsoft.ApplicationInsights.Channel;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.ApplicationInsights.Extensibility;
using Renbevia.Shared;
using Serilog;
using Serilog.Core;
using Serilog.Events;

namespace TalneRia.Tests.RenbeviaShared;

public class LoggingTests
{
    /// <summary>
    /// Implements both the Serilog sink and the telemetry processor, so one list records whatever
    /// either pipeline lets through.
    /// </summary>
    private class Collect : ILogEventSink, ITelemetryProcessor
    {
        public readonly List<object> Items = [];
        public void Emit(LogEvent logEvent) => Items.Add(logEvent);
        public void Process(ITelemetry item) => Items.Add(item);
    }

    [Fact]
    public void Default_logger_drops_filtered_messages()
    {
        var sink = new Collect();
        using var logger = new LoggerConfiguration().AddRenbeviaDefaults().WriteTo.Sink(sink).CreateLogger();

        // The defaults drop these two HTTP and EF Core messages before any sink sees them, so only
        // the templated message reaches the list.
        logger.Information("Sending HTTP request GET http://x");
        logger.Information("Executed DbCommand (3ms)");
        logger.Information("Order {Id} stored", 5);

        var kept = Assert.IsType<LogEvent>(Assert.Single(sink.Items));
        Assert.Equal("Order 5 stored", kept.RenderMessage());
        // The defaults also add a RenbeviaVersion property to every event that survives the
        // filter.
        Assert.True(kept.Properties.ContainsKey("RenbeviaVersion"));
    }

    [Fact]
    public void Filter_keeps_failures_and_drops_known_noise_by_kind()
    {
        // A successful request named healthcheck is dropped in any letter case. A failed one is
        // still sent, and a prefixed name such as "GET HealthCheck" is not treated as a health
        // check.
        Assert.False(AppInsightsLoggingFilter.ShouldSend(new RequestTelemetry { Name = "healthcheck", Success = true }));
        Assert.True(AppInsightsLoggingFilter.ShouldSend(new RequestTelemetry { Name = "HealthCheck", Success = false }));
        Assert.True(AppInsightsLoggingFilter.ShouldSend(new RequestTelemetry { Name = "GET HealthCheck", Success = true }));

        Assert.False(AppInsightsLoggingFilter.ShouldSend(new TraceTelemetry("Start processing HTTP request POST /x", SeverityLevel.Information)));
        Assert.True(AppInsightsLoggingFilter.ShouldSend(new TraceTelemetry("Order stored", SeverityLevel.Warning)));

        Assert.False(AppInsightsLoggingFilter.ShouldSend(new DependencyTelemetry { Name = "BlobClient.Upload x", Success = true }));
        Assert.True(AppInsightsLoggingFilter.ShouldSend(new DependencyTelemetry { Name = "BlobClient.Upload x", Success = false }));
        Assert.False(AppInsightsLoggingFilter.ShouldSend(new DependencyTelemetry { Name = "SQL", Target = "db.database.windows.net", Success = true }));
        Assert.True(AppInsightsLoggingFilter.ShouldSend(new DependencyTelemetry { Name = "SQL", Target = "db.database.windows.net", Success = false }));
        // A target of Blob.AcquireLease is dropped even on failure, while failed uploads and SQL
        // calls are kept.
        Assert.False(AppInsightsLoggingFilter.ShouldSend(new DependencyTelemetry { Name = "x", Target = "Blob.AcquireLease", Success = false }));
        Assert.True(AppInsightsLoggingFilter.ShouldSend(new DependencyTelemetry { Name = "x", Success = true }));

        Assert.True(AppInsightsLoggingFilter.ShouldSend(new EventTelemetry("anything")));

        var next = new Collect();
        // Process forwards to the next processor only the items ShouldSend accepts.
        var filter = new AppInsightsLoggingFilter(next);
        filter.Process(new RequestTelemetry { Name = "HealthCheck", Success = true });
        filter.Process(new EventTelemetry("kept"));
        Assert.IsType<EventTelemetry>(Assert.Single(next.Items));
    }

    [Fact]
    public void Converter_adds_its_properties()
    {
        var logEvent = new LogEvent(DateTimeOffset.UtcNow, LogEventLevel.Warning, null,
            new Serilog.Parsing.MessageTemplateParser().Parse("Order {Id}"), [new LogEventProperty("Id", new ScalarValue(5))]);

        // The fixed properties given to Create are added next to the event's own properties, which
        // arrive as strings, and the raw template.
        var telemetry = (TraceTelemetry)DorlalorTraceTelemetryConverter.Create(new() { ["Machine"] = "m1" }).Convert(logEvent, null).Single();
        Assert.Equal("m1", telemetry.Properties["Machine"]);
        Assert.Equal("5", telemetry.Properties["Id"]);
        Assert.Equal("Order {Id}", telemetry.Properties["MessageTemplate"]);

        // Without arguments, Create adds no fixed properties.
        var plain = (TraceTelemetry)DorlalorTraceTelemetryConverter.Create().Convert(logEvent, null).Single();
        Assert.False(plain.Properties.ContainsKey("Machine"));
    }
}
