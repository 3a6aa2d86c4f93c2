/*
 * Models one page of query results as either a success page deserialized from JSON or an error
 * page built in code from a status and text.
 */
using System.Collections.Generic;
using System.Net;
using Newtonsoft.Json;

namespace Renbevia.Sdk.Data;

public abstract class RenbeviaPageResult<T>
{
    protected RenbeviaPageResult()
    {
    }

    public class SuccessRenbeviaPageResult : RenbeviaPageResult<T>
    {
        [JsonProperty("continuation")]
        public string Continuation { get; set; }
        
        [JsonProperty("totalCount")]
        public int? TotalCount { get; set; }

        [JsonProperty("entities")]
        public List<T> Entities { get; set; }
        
    }

    /// <summary>
    /// Has no parameterless constructor; it is created in code, not by deserialization.
    /// </summary>
    public class ErrorRenbeviaPageResult : RenbeviaPageResult<T>
    {
        public string Error { get; set; }
        public HttpStatusCode StatusCode { get; set; }

        public ErrorRenbeviaPageResult(HttpStatusCode statusCode, string error)
        {
            Error = error;
            StatusCode = statusCode;
        }

        public override string ToString() =>
            $"HTTP status {StatusCode}: {Error}";
    }
}
