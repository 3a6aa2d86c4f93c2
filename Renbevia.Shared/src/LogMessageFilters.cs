/*
 * Holds Serilog filter expressions, each matched against the rendered message (@m) of a log event;
 * LoggerSetup passes each one to Filter.ByExcluding, so an event matching any of them is dropped.
 * They silence routine per-request chatter from the HTTP client pipeline, EF Core, Service Bus and
 * the Azure Queue, Table and Blob SDKs, plus successful requests to index.html and to a
 * live-attributes endpoint. The storage entries join conditions with 'and', so a line is dropped
 * only if it names both the SDK and the storage host.
 */
namespace Renbevia.Shared;

public static class LogMessageFilters
{
    /// <summary>
    /// Order is irrelevant: each entry becomes its own exclusion filter.
    /// </summary>
    public static readonly string[] FilteredMessages = {
        // HTTP pipeline logs
        "@m like 'Sending HTTP request %'",
        "@m like 'Start processing HTTP request %'",
        "@m like 'Received HTTP response headers %'",
        "@m like 'End processing HTTP request %'",
        // Entity Framework Core logs
        "@m like 'Executed DbCommand %'",
        "Contains(@m, ': SendAsync Start. MessageCount = ')",
        "Contains(@m, ': SendAsync done.')",
        // Service bus pipeline logs
        "@m like 'Creating send link for Identifier: %'",
        "@m like 'Send link created for Identifier: %'",
        "@m like 'Send Link Closed. %'",
        "@m like 'Trigger Details: MessageId:% SequenceNumber:%'",
        
        "StartsWith(@m, 'HTTP GET /index.html responded 200')",
        
        "Contains(@m, 'HTTP POST /infra/submit-live-attributes responded 200 in')",
        
        // Azure queues SDK logs
        "StartsWith(@m, 'Response') and Contains(@m, 'Server:Windows-Azure-Queue')",
        "StartsWith(@m, 'Request') and Contains(@m, 'Azure.Storage.Queues') and Contains(@m, '.queue.core.windows.net')",
        
        // Azure tables SDK logs
        "StartsWith(@m, 'Response') and Contains(@m, 'Server:Windows-Azure-Table')",
        "StartsWith(@m, 'Request') and Contains(@m, 'Azure.Data.Tables') and Contains(@m, '.table.core.windows.net')",
        
        // Azure blobs SDK logs
        "StartsWith(@m, 'Response') and Contains(@m, 'Server:Windows-Azure-Blob')",
        "Contains(@m, 'There is already a lease present') and Contains(@m, 'Server:Windows-Azure-Blob')",
        "StartsWith(@m, 'Request') and Contains(@m, 'Azure.Storage.Blobs') and Contains(@m, '.blob.core.windows.net')",
    };
}
