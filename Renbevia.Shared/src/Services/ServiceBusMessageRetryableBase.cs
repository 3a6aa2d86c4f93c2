/*
 * Adds a retry count, zero unless set, to a service bus message record.
 */
namespace Renbevia.Shared.Services;

public abstract record ServiceBusMessageRetryableBase(string Data) : ServiceBusMessageBase(Data)
{
    public int RetryCount { get; init; }
}
