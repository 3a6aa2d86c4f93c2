using System.Net;
using Microsoft.Extensions.DependencyInjection;
using TalneRia.Client.Http;

namespace TalneRia.Tests.Client;

public class FileTransferClientTests
{
    private class Failing(int failures) : HttpMessageHandler
    {
        public int Calls;
        /// <summary>
        /// Calls is counted before the comparison, so calls 1 to failures answer 500 and later
        /// calls answer 200.
        /// </summary>
        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken) =>
            Task.FromResult(new HttpResponseMessage(++Calls <= failures ? HttpStatusCode.InternalServerError : HttpStatusCode.OK));
    }

    private static async Task<(HttpStatusCode, int)> Get(int failures)
    {
        var handler = new Failing(failures);
        var services = new ServiceCollection();
        services.AddFileTransferHttpClient().ConfigurePrimaryHttpMessageHandler(() => handler);
        var client = services.BuildServiceProvider().GetRequiredService<IHttpClientFactory>().CreateClient("FileTransferClient");
        var response = await client.GetAsync("http://127.0.0.1:1/file");
        return (response.StatusCode, handler.Calls);
    }

    [Fact]
    public async Task Retries_three_times()
    {
        // Two failures and then a success make 3 calls. With ten failures, one try and three
        // retries make 4 calls, and the last 500 is returned.
        Assert.Equal((HttpStatusCode.OK, 3), await Get(2));
        Assert.Equal((HttpStatusCode.InternalServerError, 4), await Get(10));
    }
}
