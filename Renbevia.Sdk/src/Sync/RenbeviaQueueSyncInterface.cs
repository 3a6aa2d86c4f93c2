/*
 * Fetches one queued change per call. Poll sends a GET with a bearer token and maps the reply onto
 * RenbeviaEntityResult as a change, no change, or an error with status and body. It neither
 * retries nor catches exceptions. It reads RenbeviaUrlOptions, which AddRenbeviaSdk does not bind.
 */
using Newtonsoft.Json;
using System.Net;
using System.Net.Http.Headers;
using Microsoft.Extensions.Options;
using Renbevia.Sdk.Data;

namespace Renbevia.Sdk.Sync;

public class RenbeviaQueueSyncInterface
{
    private const string GETCHANGE_URL = "/functions/changes";

    private readonly RenbeviaUrlOptions _clientOptions;
    private readonly IHttpClientFactory _httpClientFactory;

    public RenbeviaQueueSyncInterface(
        IOptions<RenbeviaUrlOptions> clientOptions,
        IHttpClientFactory httpClientFactory)
    {
        _clientOptions = clientOptions.Value;
        _httpClientFactory = httpClientFactory;
    }
    
    private HttpClient GetClient()
    {
        var client = _httpClientFactory.CreateClient();
        client.BaseAddress = new Uri(_clientOptions.RenbeviaIntegrateBaseUrl);
        return client;
    }


    public async Task<RenbeviaEntityResult<QueueChangeDto>> Poll(string bearerToken)
    {
        using var client = GetClient();

        // The base URL's path is replaced by GETCHANGE_URL, and the URI is absolute, so the
        // client's BaseAddress does not choose the target.
        var uriBuilder = new UriBuilder(_clientOptions.RenbeviaIntegrateBaseUrl)
        {
            Path = GETCHANGE_URL,
        };

        using var req = new HttpRequestMessage(HttpMethod.Get, uriBuilder.Uri);
        req.Headers.Authorization = new AuthenticationHeaderValue("Bearer", bearerToken);

        using var res = await client.SendAsync(req);

        if (res.StatusCode == HttpStatusCode.OK)
        {
            var change = JsonConvert.DeserializeObject<QueueChangeDto>(await res.Content.ReadAsStringAsync());
            return new RenbeviaEntityResult<QueueChangeDto>.SuccessRenbeviaEntityResult(change);
        }

        if (res.StatusCode == HttpStatusCode.NoContent)
        {
            // A 204 reply means nothing was returned: it is a success whose Entity is null, so
            // callers must check Entity as well as Success.
            return new RenbeviaEntityResult<QueueChangeDto>.SuccessRenbeviaEntityResult(null);
        }

        return new RenbeviaEntityResult<QueueChangeDto>.ErrorRenbeviaEntityResult(res.StatusCode, await res.Content.ReadAsStringAsync());
    }
}
