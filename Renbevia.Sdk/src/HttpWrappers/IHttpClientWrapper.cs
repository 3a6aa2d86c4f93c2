/*
 * Abstraction over an HTTP client, so that base-address setup, request sending and PUT uploads can
 * be substituted; implementations are disposable.
 */
using System;
using System.Net.Http;
using System.Threading.Tasks;

namespace Renbevia.Sdk.HttpWrappers
{
    public interface IHttpClientWrapper : IDisposable
    {
        void SetBaseAddress(Uri baseAddress);
        Task<HttpResponseMessage> SendAsync(HttpRequestMessage req);
        Task<HttpResponseMessage> PutAsync(string uploadUrl, ByteArrayContent content);
    }
}
