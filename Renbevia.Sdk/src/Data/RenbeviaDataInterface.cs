/*
 * Wraps the data REST API: each public method builds an absolute URI from ApiDomain, applies the
 * caller's login method, sends through a fresh client from the wrapped factory, and maps the
 * response. Most methods treat only HTTP 200 as success and return a result object holding either
 * the parsed data or the status code with the body text. GetExcelDocument, SubmitLiveAttributes
 * and UploadFile throw instead. TryParse is shared by the parsing paths and turns JSON errors into
 * a list of messages rather than exceptions, which callers then fold into an error result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Serilog;
using Renbevia.Sdk.Auth;
using Renbevia.Sdk.HttpWrappers;
using JsonException = Newtonsoft.Json.JsonException;

namespace Renbevia.Sdk.Data;

public class RenbeviaDataInterface
{
    /// <summary>
    /// Read once in the constructor; ApiDomain from it is the base of every request URI and of each
    /// client's base address.
    /// </summary>
    private readonly SdkApiOptions _clientOptions;
    private readonly IHttpClientWrapperFactory _httpClientFactory;

    /// <summary>
    /// Wraps the standard IHttpClientFactory so the rest of the class only talks to
    /// IHttpClientWrapperFactory.
    /// </summary>
    public RenbeviaDataInterface(IOptions<SdkApiOptions> clientOptions, IHttpClientFactory httpClientFactory)
    {
        _clientOptions = clientOptions.Value;
        _httpClientFactory = new HttpClientFactoryWrapper(httpClientFactory);
    }

    /// <summary>
    /// This overload takes an already-wrapped factory and uses it as-is.
    /// </summary>
    internal RenbeviaDataInterface(IOptions<SdkApiOptions> clientOptions, IHttpClientWrapperFactory httpClientFactory)
    {
        _clientOptions = clientOptions.Value;
        _httpClientFactory = httpClientFactory;
    }

    /// <summary>
    /// Creates a new client on every call, and every caller disposes it with a using declaration.
    /// </summary>
    private IHttpClientWrapper GetClient()
    {
        var httpClient = _httpClientFactory.CreateClient();
        httpClient.SetBaseAddress(new Uri(_clientOptions.ApiDomain));
        return httpClient;
    }
    
    /// <summary>
    /// Will get up to pageSize entities in a single pass. You can get additional entities by using the continuation token returned in the previous query
    /// </summary>
    public async Task<RenbeviaPageResult<T>> GetAllEntities<T>(RenbeviaLoginMethod loginMethod, string entityTypeName, string filter = null, int pageSize = 100000, string continuation = null, string join = null, string project = null, string orderBy = null)
    {
        // Building and interpreting are separate internal methods, so each can be exercised
        // without sending anything.
        var req = BuildGetAllEntitiesRequest(loginMethod, entityTypeName, filter, pageSize, continuation, join, project, orderBy);

        using var client = GetClient();
        using var res = await client.SendAsync(req);
        return await InterpretGetAllEntitiesResult<T>(res);
    }

    /// <summary>
    /// Turns the optional query settings into a JSON body for a POST query request. All values are
    /// strings, including pageSize: filter "x" with pageSize 50 gives
    /// {"filter":"x","pageSize":"50"}.
    /// </summary>
    internal HttpRequestMessage BuildGetAllEntitiesRequest(RenbeviaLoginMethod loginMethod, string entityTypeName, string filter = null, int pageSize = 100000, string continuation = null, string join = null, string project = null, string orderBy = null)
    {
        var queryParams = new Dictionary<string, string>();
        if (!string.IsNullOrWhiteSpace(filter))
        {
            queryParams.Add("filter", filter);
        }

        if (!string.IsNullOrWhiteSpace(project))
        {
            queryParams.Add("project", project);
        }

        // join is sent only when project is absent; if both are given, join is silently dropped.
        if (!string.IsNullOrWhiteSpace(join) && string.IsNullOrWhiteSpace(project))
        {
            queryParams.Add("join", join);
        }

        if (!string.IsNullOrWhiteSpace(orderBy))
        {
            queryParams.Add("orderBy", orderBy);
        }

        // A pageSize of 0 or below omits the key entirely and leaves the page size to the server.
        if (pageSize >= 1)
        {
            queryParams.Add("pageSize", pageSize.ToString());
        }

        if (!string.IsNullOrWhiteSpace(continuation))
        {
            queryParams.Add("continuationToken", continuation);
        }
        
        // Assigning Path replaces any path already present in ApiDomain, keeping only its scheme,
        // host and port.
        var uriBuilder = new UriBuilder(_clientOptions.ApiDomain)
        {
            Path = $"/api/data/v2/{entityTypeName}/query",
        };
        
        var req = new HttpRequestMessage(HttpMethod.Post, uriBuilder.Uri)
        {
            Content = new StringContent(JsonConvert.SerializeObject(queryParams), Encoding.UTF8, "application/json")
        };
        // The null-forgiving operator only silences the compiler; a null loginMethod throws
        // NullReferenceException here.
        loginMethod!.Apply(req);
        return req;
    }

    /// <summary>
    /// Turns the response into either the deserialized success page or an error page carrying the
    /// status code.
    /// </summary>
    internal async Task<RenbeviaPageResult<T>> InterpretGetAllEntitiesResult<T>(HttpResponseMessage res)
    {
        if (res.StatusCode == HttpStatusCode.OK)
        {
            var data = TryParse<RenbeviaPageResult<T>.SuccessRenbeviaPageResult>(await res.Content.ReadAsStringAsync(), out var jsonParseErrors);
            // Any JSON error discards the partially parsed page, and the joined messages become
            // the error text with status 200.
            if (jsonParseErrors.Any())
            {
                return new RenbeviaPageResult<T>.ErrorRenbeviaPageResult(res.StatusCode, string.Join(", ", jsonParseErrors));
            }

            return data;
        }

        // For non-200 responses the raw body becomes the error text.
        return new RenbeviaPageResult<T>.ErrorRenbeviaPageResult(res.StatusCode, await res.Content.ReadAsStringAsync());
    }

    /// <summary>
    /// Downloads the query result as an Excel file and returns the raw bytes; filters go in the
    /// query string, not a body.
    /// </summary>
    public async Task<byte[]> GetExcelDocument(RenbeviaLoginMethod loginMethod, string entityTypeName, string filter, int pageSize = 10000)
    {
        using var client = GetClient();
        var queryString = HttpUtility.ParseQueryString("");

        if (!string.IsNullOrWhiteSpace(filter))
        {
            queryString.Add("filter", filter);
        }

        // Unlike the query request, pageSize is always sent here, even when it is zero or
        // negative.
        queryString.Add("pageSize", pageSize.ToString());

        var uriBuilder = new UriBuilder(_clientOptions.ApiDomain)
        {
            Path = $"/api/data/v2/{entityTypeName}/excel",
            Query = queryString.ToString() ?? ""
        };

        using var req = new HttpRequestMessage(HttpMethod.Get, uriBuilder.Uri);
        loginMethod!.Apply(req);

        using var res = await client.SendAsync(req);
        // Any 2xx status passes; anything else throws HttpRequestException, so this method has no
        // error-result path.
        res.EnsureSuccessStatusCode();

        return await res.Content.ReadAsByteArrayAsync();
    }

    /// <summary>
    /// Fetches one entity by id, with the same project-over-join rule as the query request but
    /// passed in the query string.
    /// </summary>
    public async Task<RenbeviaEntityResult<T>> GetById<T>(RenbeviaLoginMethod loginMethod, string entityTypeName, string entityId, string join = null, string project = null)
    {
        using var client = GetClient();
        var queryString = HttpUtility.ParseQueryString("");

        if (!string.IsNullOrWhiteSpace(project))
        {
            queryString.Add("project", project);
        }

        if (!string.IsNullOrWhiteSpace(join) && string.IsNullOrWhiteSpace(project))
        {
            queryString.Add("join", join);
        }

        var uriBuilder = new UriBuilder(_clientOptions.ApiDomain)
        {
            Path = $"/api/data/v2/{entityTypeName}/{entityId}",
            Query = queryString.ToString() ?? ""
        };
        using var req = new HttpRequestMessage(HttpMethod.Get, uriBuilder.Uri);

        // Logs the full request URI; the credentials are headers, so they are not part of this
        // message.
        Log.Information("RenbeviaDataInterface.GetById({EntityTypeName}, {EntityId}) will request to {Url}", entityTypeName, entityId, uriBuilder.Uri);
        loginMethod!.Apply(req);

        using var res = await client.SendAsync(req);
        if (res.StatusCode == HttpStatusCode.OK)
        {
            Log.Information("RenbeviaDataInterface.GetById({EntityTypeName}, {EntityId}) got an OK response", entityTypeName, entityId);
            // A body that parses with no errors is wrapped as a success even if the result is null
            // or default.
            var data = TryParse<T>(await res.Content.ReadAsStringAsync(), out var jsonParseErrors);
            if (jsonParseErrors.Any())
            {
                return new RenbeviaEntityResult<T>.ErrorRenbeviaEntityResult(res.StatusCode, string.Join(", ", jsonParseErrors));
            }

            return new RenbeviaEntityResult<T>.SuccessRenbeviaEntityResult(data);
            }

        Log.Information("RenbeviaDataInterface.GetById({EntityTypeName}, {EntityId}) got an {StatusCode} response", entityTypeName, entityId, res.StatusCode);
        return new RenbeviaEntityResult<T>.ErrorRenbeviaEntityResult(res.StatusCode, await res.Content.ReadAsStringAsync());
    }

    /// <summary>
    /// Creates an entity by POSTing the serialized request object; the response body is read before
    /// the status check because both branches use it.
    /// </summary>
    public async Task<EntityCreateResult<TResponse>> CreateEntity<TRequest, TResponse>(RenbeviaLoginMethod loginMethod, string entityTypeName, TRequest data) where TRequest: class
    {
        using var client = GetClient();
        var uriBuilder = new UriBuilder(_clientOptions.ApiDomain)
        {
            Path = $"/api/data/v2/{entityTypeName}",
        };
        using var req = new HttpRequestMessage(HttpMethod.Post, uriBuilder.Uri);
        loginMethod!.Apply(req);
        req.Content = new NewtonsoftJsonContent(data);
        using var res = await client.SendAsync(req);
        var body = await res.Content.ReadAsStringAsync();
        if (res.StatusCode == HttpStatusCode.OK)
        {
            var responseData = TryParse<TResponse>(body, out var jsonParseErrors);
            if (jsonParseErrors.Any())
            {
                // Parse messages are joined with a bare comma here, unlike the ", " used by the
                // other methods.
                return EntityCreateResult<TResponse>.Failed(string.Join(",", jsonParseErrors));
            }
            return EntityCreateResult<TResponse>.Success(responseData);
        }

        Log.Error("Adding data to Renbevia failed, status code = {StatusCode}, error = {Error}", res.StatusCode, body);
        return EntityCreateResult<TResponse>.Failed(body);
    }
    
    /// <summary>
    /// Deletes by Guid, which formats into the path in its default hyphenated form. Only status 200
    /// returns true; any other status, including other 2xx codes, is logged and returns false.
    /// </summary>
    public async Task<bool> DeleteEntity(RenbeviaLoginMethod loginMethod, string entityTypeName, Guid entityId)
    {
        using var client = GetClient();
        var uriBuilder = new UriBuilder(_clientOptions.ApiDomain)
        {
            Path = $"/api/data/v2/{entityTypeName}/{entityId}",
        };
        using var req = new HttpRequestMessage(HttpMethod.Delete, uriBuilder.Uri);
        loginMethod!.Apply(req);

        using var res = await client.SendAsync(req);
        
        if (res.StatusCode != HttpStatusCode.OK)
        {
            var body = await res.Content.ReadAsStringAsync();
            Log.Error("Deleting data in Renbevia failed, status code = {StatusCode}, error = {Error}", res.StatusCode, body);
            return false;
        }

        return true;
    }

    /// <summary>
    /// Deserializes with an error handler that records each message and marks it handled, so
    /// Newtonsoft keeps going instead of throwing. The caller gets whatever object was built plus
    /// the list; an empty list means a clean parse.
    /// </summary>
    private static T TryParse<T>(string responseBody, out List<string> jsonParseErrors)
    {
        var tmpJsonParseErrors = new List<string>();
        var data = JsonConvert.DeserializeObject<T>(responseBody, new JsonSerializerSettings
        {

            Error = (_, args) =>
            {
                tmpJsonParseErrors.Add(args.ErrorContext.Error.Message);
                // Marking the error handled is what stops the exception from propagating out of
                // DeserializeObject.
                args.ErrorContext.Handled = true;
            }
        });
        jsonParseErrors = tmpJsonParseErrors;
        return data;
    }

    /// <summary>
    /// POSTs the whole sequence to the bulk endpoint and expects a JSON array with one create
    /// result per item. TRequest has no class constraint here, unlike CreateEntity.
    /// </summary>
    public async Task<List<EntityCreateResult<TResponse>>> CreateEntityBulk<TRequest, TResponse>(RenbeviaLoginMethod loginMethod, string entityTypeName, IEnumerable<TRequest> data)
    {
        using var client = GetClient();
        var uriBuilder = new UriBuilder(_clientOptions.ApiDomain)
        {
            Path = $"/api/data/v2/{entityTypeName}/bulk",
        };
        using var req = new HttpRequestMessage(HttpMethod.Post, uriBuilder.Uri);
        loginMethod!.Apply(req);
        req.Content = new NewtonsoftJsonContent(data);
        using var res = await client.SendAsync(req);
        var body = await res.Content.ReadAsStringAsync();
        if (res.StatusCode == HttpStatusCode.OK)
        {
            var responseData = TryParse<List<EntityCreateResult<TResponse>>>(body, out var jsonParseErrors);
            if (jsonParseErrors.Any())
            {
                // On a parse error the per-item results are discarded, and the raw body, not the
                // parse messages, becomes a single failed entry.
                return [EntityCreateResult<TResponse>.Failed(body)];
            }

            return responseData;
        }

        Log.Error("Adding data to Renbevia failed, status code = {StatusCode}, error = {Error}", res.StatusCode, body);
        // Transport-level failure also collapses into a one-element list, so callers cannot match
        // entries to inputs in this case.
        return [EntityCreateResult<TResponse>.Failed(body)];
    }

    /// <summary>
    /// Sends a full update as a POST to the entity's own URI and reuses EntityCreateResult as its
    /// return type.
    /// </summary>
    public async Task<EntityCreateResult<TResponse>> UpdateEntity<TRequest, TResponse>(RenbeviaLoginMethod loginMethod, string entityTypeName, string entityId, TRequest data) where TRequest: class
    {
        using var client = GetClient();
        var uriBuilder = new UriBuilder(_clientOptions.ApiDomain)
        {
            Path = $"/api/data/v2/{entityTypeName}/{entityId}",
        };
        using var req = new HttpRequestMessage(HttpMethod.Post, uriBuilder.Uri);
        loginMethod!.Apply(req);
        req.Content = new NewtonsoftJsonContent(data);
        using var res = await client.SendAsync(req);
        var body = await res.Content.ReadAsStringAsync();
        if (res.StatusCode == HttpStatusCode.OK)
        {
            var responseData = TryParse<TResponse>(body, out var jsonParseErrors);
            if (jsonParseErrors.Any())
            {
                return EntityCreateResult<TResponse>.Failed(string.Join(", ", jsonParseErrors));
            }
            return EntityCreateResult<TResponse>.Success(responseData);
        }
        Log.Error("Updating data in Renbevia failed, status code = {StatusCode}, error = {Error}", res.StatusCode, body);
        return EntityCreateResult<TResponse>.Failed(body);
    }
    
    /// <summary>
    /// Sends a partial update with HTTP PATCH; data is any object and is serialized as-is, so only
    /// its members reach the server.
    /// </summary>
    public async Task<EntityCreateResult<T>> PatchEntity<T>(RenbeviaLoginMethod loginMethod, string entityTypeName, string entityId, object data)
    {
        using var client = GetClient();
        var uriBuilder = new UriBuilder(_clientOptions.ApiDomain)
        {
            Path = $"/api/data/v2/{entityTypeName}/{entityId}",
        };
        using var req = new HttpRequestMessage(HttpMethod.Patch, uriBuilder.Uri);
        loginMethod!.Apply(req);
        req.Content = new NewtonsoftJsonContent(data);
        using var res = await client.SendAsync(req);
        var body = await res.Content.ReadAsStringAsync();
        if (res.StatusCode == HttpStatusCode.OK)
        {
            var responseData = TryParse<T>(body, out var jsonParseErrors);
            if (jsonParseErrors.Any())
            {
                return EntityCreateResult<T>.Failed(string.Join(", ", jsonParseErrors));
            }
            return EntityCreateResult<T>.Success(responseData);
        }
        Log.Error("Patching data in Renbevia failed, status code = {StatusCode}, error = {Error}", res.StatusCode, body);
        return EntityCreateResult<T>.Failed(body);
    }
    
    /// <summary>
    /// Posts an anonymous object whose member names (entityTypeName, entityId, data) become the
    /// JSON property names. It returns nothing on success and throws on any non-200 status.
    /// </summary>
    public async Task SubmitLiveAttributes(RenbeviaLoginMethod loginMethod, string entityTypeName, string entityId, object data)
    {
        using var client = GetClient();
        var uriBuilder = new UriBuilder(_clientOptions.ApiDomain)
        {
            Path = "/api/infra/submit-live-attributes",
        };
        using var req = new HttpRequestMessage(HttpMethod.Post, uriBuilder.Uri);
        // Content is set before Apply here; the order does not matter because Apply only touches
        // request headers.
        req.Content = new NewtonsoftJsonContent(new {
            entityTypeName, entityId, data
        });
        loginMethod!.Apply(req);

        using var submitAttributeRes = await client.SendAsync(req);
        var body = await submitAttributeRes.Content.ReadAsStringAsync();
        if (submitAttributeRes.StatusCode != HttpStatusCode.OK)
        {
            Log.Error("Sending live attributes to Renbevia failed, status code = {StatusCode}, error = {Error}", submitAttributeRes.StatusCode, body);
            throw new Exception("sending live attributes failed, response = " + body);
        }
    }
    
    /// <summary>
    /// Uploads a file as multipart form data and returns the server's description of the stored
    /// file.
    /// </summary>
    public async Task<RenbeviaFileUploadResult> UploadFile(RenbeviaLoginMethod loginMethod, string entityTypeName, string filename, string contentType, byte[] filecontents)
    {
        using var client = GetClient();
        var uriBuilder = new UriBuilder(_clientOptions.ApiDomain)
        {
            Path = $"/api/data/v2/{entityTypeName}/upload-file",
        };
        using var content = new MultipartFormDataContent();
        var fileContent = new ByteArrayContent(filecontents);
        fileContent.Headers.ContentType = new MediaTypeHeaderValue(contentType);
        // The file part is named "FormFile" and carries the filename; the name is also sent again
        // as a separate "FileName" text field.
        content.Add(fileContent, "FormFile", filename);
        content.Add(new StringContent(filename), "FileName");
        
        using var req = new HttpRequestMessage(HttpMethod.Post, uriBuilder.Uri);
        // Disposing the request also disposes this content, which is additionally under its own
        // using declaration.
        req.Content = content;
        loginMethod!.Apply(req);

        using var uploadRes = await client.SendAsync(req);
        var body = await uploadRes.Content.ReadAsStringAsync();
        if (uploadRes.StatusCode != HttpStatusCode.OK)
        {
            Log.Error("Uploading file failed, status code = {StatusCode}, error = {Error}", uploadRes.StatusCode, body);
            throw new Exception("Uploading file failed, response = " + body);
        }

        // Parsed without TryParse, so malformed JSON throws a Newtonsoft exception instead of
        // producing an error result.
        return JsonConvert.DeserializeObject<RenbeviaFileUploadResult>(body);
    }
}
