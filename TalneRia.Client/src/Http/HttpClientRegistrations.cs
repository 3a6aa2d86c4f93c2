/*
 * Registers a named HttpClient whose requests run through a retry pipeline, so failed transfers
 * are retried up to three times.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Http.Resilience;
using Polly;

namespace TalneRia.Client.Http;
public static class HttpClientRegistrations
{
    public static IHttpClientBuilder AddFileTransferHttpClient(this IServiceCollection services)
    {
        var builder = services.AddHttpClient("FileTransferClient");
        builder.AddResilienceHandler("file-transfer-retry", pipeline =>
            {
                // Linear backoff adds the 200 ms base each attempt, giving about 200, 400 and 600
                // ms before the three retries.
                pipeline.AddRetry(new HttpRetryStrategyOptions
                {
                    MaxRetryAttempts = 3,
                    BackoffType = DelayBackoffType.Linear,
                    Delay = TimeSpan.FromMilliseconds(200)
                });
            });
        // Returning the builder lets callers chain further handlers.
        return builder;
    }
}
