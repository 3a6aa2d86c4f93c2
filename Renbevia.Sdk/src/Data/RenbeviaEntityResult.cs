/*
 * Result wrapper for entity calls: an abstract base with a Success flag and two nested subclasses.
 * Callers test Success, then cast to SuccessRenbeviaEntityResult to read Entity, which may be
 * null, or to ErrorRenbeviaEntityResult to read StatusCode and Message.
 */
using System.Net;
using Newtonsoft.Json;

namespace Renbevia.Sdk.Data;

public abstract partial class RenbeviaEntityResult<TEntity>
{
    public class SuccessRenbeviaEntityResult : RenbeviaEntityResult <TEntity>
    {
        public SuccessRenbeviaEntityResult(TEntity entity)
        {
            Success = true;
            Entity = entity;
        }

        public TEntity Entity { get; set; }
    }

    public partial class ErrorRenbeviaEntityResult : RenbeviaEntityResult <TEntity>
    {
        public ErrorRenbeviaEntityResult(HttpStatusCode statusCode, string message)
        {
            Success = false;
            StatusCode = statusCode;
            Message = message;
        }

        public HttpStatusCode StatusCode { get; set; }
        public string Message { get; set; }
    }

    public bool Success { get; set; }
}
