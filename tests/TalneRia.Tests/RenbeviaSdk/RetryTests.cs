using System.Net;
using Microsoft.Extensions.Options;
using Newtonsoft.Json.Linq;
using Renbevia.Sdk;
using Renbevia.Sdk.Gateway;

namespace TalneRia.Tests.RenbeviaSdk;

public class RetryTests
{
    /// <summary>
    /// Serves as both the handler and the client factory. Each call answers with the next status in
    /// the list, and once the list runs out the last status repeats.
    /// </summary>
    private class Answers(params HttpStatusCode[] statuses) : HttpMessageHandler, IHttpClientFactory
    {
        public int Calls;
        /// <summary>
        /// disposeHandler: false keeps this handler and its Calls count alive after the SDK
        /// disposes each client it creates.
        /// </summary>
        public HttpClient CreateClient(string name) => new(this, disposeHandler: false);

        protected override Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            // Math.Min clamps the index. With three statuses, the fourth and later calls all get
            // index 2.
            var status = statuses[Math.Min(Calls++, statuses.Length - 1)];
            return Task.FromResult(new HttpResponseMessage(status) { Content = new StringContent(status == HttpStatusCode.OK ? "42" : "down") });
        }
    }

    private static TalneRiaInterface Gateway(Answers answers) =>
        new(Options.Create(new SdkApiOptions { ApiDomain = "http://127.0.0.1:1" }), answers);

    [Fact]
    public async Task Gateway_calls_retry_on_5xx_until_an_answer()
    {
        var answers = new Answers(HttpStatusCode.InternalServerError, HttpStatusCode.BadGateway, HttpStatusCode.OK);
        var sent = await Gateway(answers).SendMessage(StandInServer.ApiKey, "u", new JObject());
        Assert.Equal((true, 42, 3), (sent.Success, sent.MessageId, answers.Calls));

        // A 404 is not retried. The error body comes back after a single call.
        var notFound = new Answers(HttpStatusCode.NotFound);
        Assert.Equal("down", (await Gateway(notFound).PollResult(StandInServer.ApiKey, 1)).Error);
        Assert.Equal(1, notFound.Calls);
    }

    [Fact]
    public async Task Gateway_calls_give_up_after_six_attempts()
    {
        var answers = new Answers(HttpStatusCode.ServiceUnavailable);
        var sent = await Gateway(answers).SendMessage(StandInServer.ApiKey, "u", new JObject());
        // Six calls means the first attempt plus the five retries named in the message.
        Assert.Equal((false, "Request failed after 5 retries with status code ServiceUnavailable", 6), (sent.Success, sent.Error, answers.Calls));
    }
}
