#nullable enable

using System.Collections.Generic;

namespace TalneRia.Shared
{
    /// <summary>
    /// ActiveCommandIds lists the command ids the client is running. Send an empty list rather than
    /// null.
    /// </summary>
    public record HealthCheckPayload(
        ClientMetadata Metadata,
        List<int> ActiveCommandIds);
}
