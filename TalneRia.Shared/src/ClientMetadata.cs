#nullable enable

namespace TalneRia.Shared
{
    /// <summary>
    /// Host details the client sends inside each HealthCheckPayload.
    /// </summary>
    public record ClientMetadata(
        string HostName,
#nullable enable
        string GatewayClientVersion);
}
