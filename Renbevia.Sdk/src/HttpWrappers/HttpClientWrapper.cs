/*
 * Thin pass-through that lets callers depend on IHttpClientWrapper. It owns its HttpClient, and
 * Dispose disposes it. SetBaseAddress only affects requests that use relative URIs.
 */
namespace Renbevia.Sdk.HttpWrappers;

public class HttpClientWrapper : IHttpClientWrapper, IDisposable
{
    private readonly HttpClient _httpClient;

    public HttpClientWrapper(HttpClient httpClient)
    {
        _httpClient = httpClient;
    }

    public void SetBaseAddress(Uri baseAddress)
    {
        _httpClient.BaseAddress = baseAddress;
    }

    public Task<HttpResponseMessage> SendAsync(HttpRequestMessage req)
    {
        return _httpClient.SendAsync(req);
    }
    
    public Task<HttpResponseMessage> PutAsync(string uploadUrl, ByteArrayContent content)
    {
        return _httpClient.PutAsync(uploadUrl, content);
    }
    
    public void Dispose()
    {
        _httpClient?.Dispose();
    }
}
