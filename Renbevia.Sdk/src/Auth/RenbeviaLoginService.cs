/*
 * Wraps three calls to the user-access endpoints of the configured API domain: API-key
 * authentication, impersonation with a token, and fetching user info with a bearer token. Each
 * public method gets a client from GetClient and sends one request to an absolute URI built from
 * ApiDomain plus a fixed path. It then reads the response body as a string. Bodies of 200 and 400
 * responses are deserialized with Newtonsoft.Json into the result type, and any other status is
 * logged through Serilog's static logger and returns null.
 */
using Microsoft.Extensions.Http;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Serilog;
using System;
using System.Net;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;

namespace Renbevia.Sdk.Auth
{
    public class RenbeviaLoginService
    {
        private readonly SdkApiOptions _clientOptions;
        private readonly IHttpClientFactory _httpClientFactory;

        public RenbeviaLoginService(IOptions<SdkApiOptions> clientOptions, IHttpClientFactory httpClientFactory)
        {
            _clientOptions = clientOptions.Value;
            _httpClientFactory = httpClientFactory;
        }

        /// <summary>
        /// Builds a factory client with BaseAddress set from ApiDomain, and each caller disposes it
        /// with using. If ApiDomain is not an absolute URI, the Uri constructor throws here.
        /// </summary>
        private HttpClient GetClient()
        {
            var client = _httpClientFactory.CreateClient();
            client.BaseAddress = new Uri(_clientOptions.ApiDomain);
            return client;
        }

        public async Task<RenbeviaAuthenticateResult?> ApiKeyLogin(string apiKey)
        {
            using var client = GetClient();
            var builder = new UriBuilder(_clientOptions.ApiDomain)
            {
                Path = "/api/user-access/authenticate-key"
            };

            using var req = new HttpRequestMessage(HttpMethod.Post, builder.Uri);
            req.Content = JsonContent.Create(new { apiKey });
            using var res = await client.SendAsync(req);
            var body = await res.Content.ReadAsStringAsync();

            // A 400 is handled like a 200: its body is parsed as well, so the caller receives what
            // the result type maps from the rejection body instead of null.
            if (res.StatusCode == HttpStatusCode.OK || res.StatusCode == HttpStatusCode.BadRequest)
            {
                return JsonConvert.DeserializeObject<RenbeviaAuthenticateResult>(body);
            }

            Log.Error("Logging in to Dorlalor failed, status code = {StatusCode}, error = {Error}", res.StatusCode, body);
            return null;
        }

        public async Task<ImpersonateResult?> UseImpersonateToken(string token, string userId, int? applicationRoleId)
        {
            using var client = GetClient();
            var builder = new UriBuilder(_clientOptions.ApiDomain)
            {
                Path = "/api/user-access/impersonate"
            };

            using var req = new HttpRequestMessage(HttpMethod.Post, builder.Uri);
            // applicationRoleId is nullable, and when it has no value it is sent as a JSON null
            // property.
            req.Content = JsonContent.Create(new { token, userId, applicationRoleId });
            using var res = await client.SendAsync(req);
            var body = await res.Content.ReadAsStringAsync();

            if (res.StatusCode == HttpStatusCode.OK || res.StatusCode == HttpStatusCode.BadRequest)
            {
                return JsonConvert.DeserializeObject<ImpersonateResult>(body);
            }

            Log.Error("Impersonating user failed, status code = {StatusCode}, error = {Error}", res.StatusCode, body);
            return null;
        }

        public async Task<RenbeviaAuthenticateResult?> GetUserInfo(string token)
        {
            using var client = GetClient();
            var builder = new UriBuilder(_clientOptions.ApiDomain)
            {
                Path = "/api/user-access/get-info"
            };

            using var req = new HttpRequestMessage(HttpMethod.Get, builder.Uri);
            // The token travels only in the Authorization header as a Bearer credential, and this
            // GET has no body.
            req.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
            using var res = await client.SendAsync(req);
            var body = await res.Content.ReadAsStringAsync();

            if (res.StatusCode == HttpStatusCode.OK || res.StatusCode == HttpStatusCode.BadRequest)
            {
                return JsonConvert.DeserializeObject<RenbeviaAuthenticateResult>(body);
            }

            Log.Error("Getting user info failed, status code = {StatusCode}, error = {Error}", res.StatusCode, body);
            return null;
        }
    }
}
