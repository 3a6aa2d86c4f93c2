/*
 * Builds browser links from ClientDomain. Type "order" with id "42" gives ClientDomain +
 * "/data/order/detail/42"; the values are inserted without URL escaping.
 */
using Microsoft.Extensions.Options;

namespace Renbevia.Sdk;

public class RenbeviaWebUrlGenerator
{
    private readonly SdkApiOptions _clientOptions;

    public RenbeviaWebUrlGenerator(IOptions<SdkApiOptions> clientOptions)
    {
        _clientOptions = clientOptions.Value;
    }

    public string GetEntityDetailUrl(string entityTypeName, string entityId)
    {
        return $"{_clientOptions.ClientDomain}/data/{entityTypeName}/detail/{entityId}";
    }
}
