/*
 * Looks up users through the API's user-access endpoint. GetUsersByRoleAndProfile builds a query
 * from a role name and an optional filter, then sends one authenticated GET with a fresh client.
 * It deserializes the JSON array into RenbeviaUserResponse objects. There is no retry: transport
 * exceptions reach the caller, and non-200 replies are logged and become null.
 */
using Newtonsoft.Json;
using Serilog;
using Renbevia.Sdk.Auth;
using System.Net;
using System.Web;
using Microsoft.Extensions.Options;
using Renbevia.Sdk.HttpWrappers;

namespace Renbevia.Sdk.UserManagement;

public class RenbeviaUserManagementInterface
{
    private readonly SdkApiOptions _clientOptions;
    private readonly IHttpClientWrapperFactory _httpClientFactory;

    public RenbeviaUserManagementInterface(
        IOptions<SdkApiOptions> clientOptions,
        IHttpClientFactory httpClientFactory)
    {
        _clientOptions = clientOptions.Value;
        _httpClientFactory = new HttpClientFactoryWrapper(httpClientFactory);
    }

    internal RenbeviaUserManagementInterface(
        IOptions<SdkApiOptions> clientOptions,
        IHttpClientWrapperFactory httpClientFactory)
    {
        _clientOptions = clientOptions.Value;
        _httpClientFactory = httpClientFactory;
    }
    
    private IHttpClientWrapper GetClient()
    {
        var client = _httpClientFactory.CreateClient();
        client.SetBaseAddress(new Uri(_clientOptions.ApiDomain));
        return client;
    }

    public async Task<List<RenbeviaUserResponse>> GetUsersByRoleAndProfile(RenbeviaLoginMethod loginMethod,
        string roleName, string filter)
    {
        using var client = GetClient();

        // The collection's ToString URL-encodes its values. Role "admin" with filter "x" gives
        // applicationRoleName=admin&filter=x; a filter that is null, empty or whitespace is left
        // out entirely.
        var query = HttpUtility.ParseQueryString(string.Empty);
        query.Add("applicationRoleName", roleName);
        if (!string.IsNullOrWhiteSpace(filter))
        {
            query.Add("filter", filter);
        }

        var uriBuilder = new UriBuilder(_clientOptions.ApiDomain)
        {
            Path = $"/api/user-access/users",
            Query = query.ToString()
        };

        using var req = new HttpRequestMessage(HttpMethod.Get, uriBuilder.Uri);
        loginMethod.Apply(req);
        
        using var getUsersRes = await client.SendAsync(req);
        var getUsersResBody = await getUsersRes.Content.ReadAsStringAsync();
        if (getUsersRes.StatusCode != HttpStatusCode.OK)
        {
            Log.Error("Fetching users from Renbevia failed, status code = {StatusCode}, error = {Error}",
                getUsersRes.StatusCode, getUsersResBody);
            // Callers get null, not an empty list, for any status other than 200; an empty JSON
            // array on 200 still gives an empty list.
            return null;
        }

        return JsonConvert.DeserializeObject<List<RenbeviaUserResponse>>(getUsersResBody);

    }
}
