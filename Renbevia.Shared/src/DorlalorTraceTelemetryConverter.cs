/*
 * A Serilog-to-Application Insights trace converter that writes a fixed set of extra key/value
 * pairs onto every telemetry item, then lets the base converter forward the log event's own
 * properties. Instances come from the two Create factories. The dictionary passed in is kept and
 * read again on each event.
 */
using Microsoft.ApplicationInsights.DataContracts;
using Newtonsoft.Json;
using Serilog.Events;
using Serilog.Sinks.ApplicationInsights.TelemetryConverters;

namespace Renbevia.Shared;

public class DorlalorTraceTelemetryConverter :
  TraceTelemetryConverter
{
  private Dictionary<string, string>? _additionalProperties;

  public DorlalorTraceTelemetryConverter(Dictionary<string, string>? additionalProperties)
  {
    this._additionalProperties = additionalProperties;
  }

  public static ITelemetryConverter Create() => new DorlalorTraceTelemetryConverter(null);
  public static ITelemetryConverter Create(Dictionary<string, string> additionalProperties) => new DorlalorTraceTelemetryConverter(additionalProperties);

  public override void ForwardPropertiesToTelemetryProperties(LogEvent logEvent, ISupportProperties telemetryProperties,
    IFormatProvider? formatProvider)
  {
    if (_additionalProperties is not null)
    {
      foreach (var item in _additionalProperties)
      {
        // The indexer overwrites rather than throws, so a key already present on the telemetry
        // takes the configured value.
        telemetryProperties.Properties[item.Key] = item.Value;
      }
    }

    // This runs after the extra pairs are written, so any key the base call writes replaces the
    // value set above.
    base.ForwardPropertiesToTelemetryProperties(logEvent, telemetryProperties, formatProvider, false, true, true);
  }
}
