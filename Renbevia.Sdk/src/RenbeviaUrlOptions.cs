/*
 * Holds the base URL that RenbeviaQueueSyncInterface sends its requests to.
 */
namespace Renbevia.Sdk;

public class RenbeviaUrlOptions
{
    public string RenbeviaIntegrateBaseUrl { get; set; }

    public override string ToString()
    {
        return $"baseUrl: {RenbeviaIntegrateBaseUrl}";
    }
}
