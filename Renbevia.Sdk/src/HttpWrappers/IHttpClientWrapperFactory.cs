/*
 * Factory contract that hands out disposable IHttpClientWrapper instances.
 */
namespace Renbevia.Sdk.HttpWrappers
{
    public interface IHttpClientWrapperFactory
    {
        IHttpClientWrapper CreateClient();
    }
}
