/*
 * Talks to the gateway API: it sends a JSON message to a user's device, registers callbacks on a
 * sent message and polls for that message's result. Each public method serializes its body and
 * passes it to PerformApiRequest. It then turns the HTTP response, or any exception, into a result
 * object with Success, Error and an id or parsed JSON, so failures come back as values and are not
 * thrown. PerformApiRequest builds a fresh request and client for each attempt and retries network
 * errors and 5xx replies with growing delays.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog;
using Renbevia.Sdk.Auth;
using System.Text;
using Microsoft.Extensions.Options;
using Renbevia.Sdk.HttpWrappers;

namespace Renbevia.Sdk.Gateway;

public class TalneRiaInterface : ITalneRiaInterface
{
    private readonly SdkApiOptions _clientOptions;
    private readonly IHttpClientWrapperFactory _httpClientFactory;

    public TalneRiaInterface(
        IOptions<SdkApiOptions> clientOptions,
        IHttpClientFactory httpClientFactory)
    {
        _clientOptions = clientOptions.Value;
        _httpClientFactory = new HttpClientFactoryWrapper(httpClientFactory);
    }

    /// <summary>
    /// Takes a wrapper factory directly; because it is internal, only this assembly or assemblies
    /// granted its internals can supply their own.
    /// </summary>
    internal TalneRiaInterface(
        IOptions<SdkApiOptions> clientOptions,
        IHttpClientWrapperFactory httpClientFactory)
    {
        _clientOptions = clientOptions.Value;
        _httpClientFactory = httpClientFactory;
    }

    /// <summary>
    /// Each call returns a new client with its base address set to ApiDomain; PerformApiRequest
    /// disposes it after one attempt.
    /// </summary>
    private IHttpClientWrapper GetClient()
    {
        var client = _httpClientFactory.CreateClient();
        client.SetBaseAddress(new Uri(_clientOptions.ApiDomain));
        return client;
    }
    
    /// <summary>
    /// Posts to the send-to-device endpoint. A success body must be the new message's integer id,
    /// which the callback methods and PollResult later take as messageId.
    /// </summary>
    public async Task<SendMessageResult> SendMessage(RenbeviaLoginMethod loginMethod, string userId,
        JObject message)
    {
        try
        {
            
            var path = "/api/gateway/send-to-device";
            var sendMessageObj = new
            {
                user = userId,
                message
            };
            var body = JsonConvert.SerializeObject(sendMessageObj);

            using var res = await PerformApiRequest(HttpMethod.Post, loginMethod, path, body);
            var responseString = await res.Content.ReadAsStringAsync();

            if (res.IsSuccessStatusCode)
            {
                // If a success body is not a plain integer, int.Parse throws, and the catch below
                // turns that into Success = false.
                return new SendMessageResult
                {
                    Success = true,
                    MessageId = int.Parse(responseString)
                };
            }
            else
            {
                return new SendMessageResult
                {
                    Success = false,
                    Error = responseString
                };
            }
        }
        catch (Exception e)
        {
            // Also catches the HttpRequestException thrown once retries run out; Error then holds
            // the exception message, not a response body.
            return new SendMessageResult
            {
                Success = false,
                Error = e.Message
            };
        }
    }


    /// <summary>
    /// Posts netName and placeName as a callback on the message; the JSON names come from the
    /// anonymous type exactly as written.
    /// </summary>
    public async Task<RegisterCallbackResult> RegisterPetriCallback(
        RenbeviaLoginMethod loginMethod,
        int messageId,
        string netName,
        string placeName)
    {
        var callbackObj = new
        {
            netName,
            placeName
        };
        return await RegisterCallback(loginMethod, messageId, callbackObj);
    }
    
    public async Task<RegisterCallbackResult> RegisterLiveAttributeCallback(
        RenbeviaLoginMethod loginMethod,
        int messageId,
        string entityType,
        string entityId,
        string attribute)
    {
        var callbackObj = new
        {
            entityType,
            entityId,
            attribute
        };
        return await RegisterCallback(loginMethod, messageId, callbackObj);
    }


    public async Task<PollResult> PollResult(RenbeviaLoginMethod loginMethod, int messageId)
    {
        try
        {
            var path = $"/api/gateway/messages/{messageId}/result";
            using var res = await PerformApiRequest(HttpMethod.Get, loginMethod, path, null);

            var responseString = await res.Content.ReadAsStringAsync();
            // Only exactly 200 counts as success. Any other status, including 204, returns Success
            // = false with the raw body as Error.
            if (res.StatusCode == System.Net.HttpStatusCode.OK)
            {
                return new PollResult
                {
                    Success = true,
                    Result = JObject.Parse(responseString)
                };
            }
            else
            {
                return new PollResult
                {
                    Success = false,
                    Error = responseString
                };
            }
        }
        catch (Exception e)
        {
            return new PollResult
            {
                Success = false,
                Error = e.Message
            };
        }
    }

    /// <summary>
    /// Shared by both Register methods: posts the callback object to the message's callbacks
    /// endpoint and parses the success body as the integer callback id.
    /// </summary>
    private async Task<RegisterCallbackResult> RegisterCallback(
        RenbeviaLoginMethod loginMethod,
        int messageId,
        object callbackObj)
    {
        try
        {

            var path = $"/api/gateway/messages/{messageId}/callbacks";
            var body = JsonConvert.SerializeObject(callbackObj);


            using var res = await PerformApiRequest(HttpMethod.Post, loginMethod, path, body);
            var responseString = await res.Content.ReadAsStringAsync();

            if (res.IsSuccessStatusCode)
            {
                return new RegisterCallbackResult
                {
                    Success = true,
                    CallbackId = int.Parse(responseString)
                };
            }
            else
            {
                return new RegisterCallbackResult
                {
                    Success = false,
                    Error = responseString
                };
            }
        }
        catch (Exception e)
        {
            return new RegisterCallbackResult
            {
                Success = false,
                Error = e.Message
            };
        }
    }

    /// <summary>
    /// Sends one API call in up to six attempts. A reply below 500, including 4xx, is returned at
    /// once, and the caller must dispose it. A 5xx reply or a thrown exception leads to a wait and
    /// another try; a failure on the last attempt is thrown.
    /// </summary>
    private async Task<HttpResponseMessage> PerformApiRequest(HttpMethod method, RenbeviaLoginMethod loginMethod,
        string path, string body)
    {
        // The waits before the second through sixth attempts add up to 250 + 500 + 1000 + 2000 +
        // 4000 = 7750 ms.
        int[] waitTimes = [250, 500, 1000, 2000, 4000];
        int maxRetries = 5;


        for (int tryCount = 0; tryCount <= maxRetries; ++tryCount)
        {
            // Clamps the index to the last entry, so tryCount 5 maps to 4000 rather than running
            // past the array.
            var waitTimeIndex = tryCount >= waitTimes.Length ? waitTimes.Length - 1 : tryCount;
            var waitTime = waitTimes[waitTimeIndex];

            HttpResponseMessage res = null;
            try
            {
                // Setting Path replaces any path already in ApiDomain. The resulting URI is
                // absolute, so the client's base address does not change the target.
                var uriBuilder = new UriBuilder(_clientOptions.ApiDomain)
                {
                    Path = path
                };

                // A new message is built for each attempt because HttpClient refuses to send one
                // request message twice; only a non-empty body gets JSON content.
                using var req = new HttpRequestMessage(method, uriBuilder.Uri);
                if (!string.IsNullOrEmpty(body))
                {
                    req.Content = new StringContent(body, Encoding.UTF8, "application/json");
                }

                loginMethod.Apply(req);

                using var client = GetClient();
                res = await client.SendAsync(req);

                if ((int)res.StatusCode >= 500)
                {
                    res.Dispose();
                    // On the sixth attempt a 5xx reply is thrown, and the catch filter is false at
                    // that point, so the exception leaves the method.
                    if (tryCount == maxRetries)
                    {
                        throw new HttpRequestException($"Request failed after {maxRetries} retries with status code {res.StatusCode}");
                    }
                    Log.Warning("Performing request to API gave error status, path = {Path}, status = {Status}, going to retry", path, res.StatusCode);
                }
                else
                {
                    return res;
                }
            }
            catch (Exception e) when (tryCount < maxRetries)
            {
                // Failures on earlier attempts are logged and swallowed; res is null here if
                // SendAsync itself threw.
                Log.Warning(e, "Performing request to API failed, path = {Path}, going to retry", path);
                res?.Dispose();
            }

            await Task.Delay(waitTime);
        }

        throw new HttpRequestException($"Request failed after {maxRetries} retries");
    }
}
