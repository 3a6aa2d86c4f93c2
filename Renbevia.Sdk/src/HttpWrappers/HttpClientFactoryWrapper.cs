/*
 * Adapts IHttpClientFactory to IHttpClientWrapperFactory: each CreateClient call wraps a new
 * HttpClient built from the factory's default, unnamed configuration.
 */
namespace Renbevia.Sdk.HttpWrappers;

public class HttpClientFactoryWrapper : IHttpClientWrapperFactory
{
    private readonly IHttpClientFactory _httpClientFactory;

    public HttpClientFactoryWrapper(IHttpClientFactory httpClientFactory)
    {
        _httpClientFactory = httpClientFactory;
    }

    public IHttpClientWrapper CreateClient()
    {
        return new HttpClientWrapper(_httpClientFactory.CreateClient());
    }
}
