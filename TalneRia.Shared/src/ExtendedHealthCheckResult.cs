#nullable enable

using System.Collections.Generic;

namespace TalneRia.Shared
{
    /// <summary>
    /// Configuration may be null. CommandsToCancel is not nullable, so send an empty list when
    /// nothing needs cancelling.
    /// </summary>
    public record ExtendedHealthCheckResult(
        HealthCheckResult Status,
        ClientConfiguration? Configuration,
#nullable enable
        List<int> CommandsToCancel);
}
