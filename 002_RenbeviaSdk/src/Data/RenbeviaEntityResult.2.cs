using System.Net;

namespace Renbevia.Sdk.Data;

/// <summary>
/// Result of a single-entity read; callers type-check for the Success or Error subclass. The
/// protected constructor keeps other subclasses outside the hierarchy.
/// </summary>
public abstract class RenbeviaEntityResult<T>
{
    protected RenbeviaEntityResult()
    {
    }

    public class SuccessRenbeviaEntityResult(T entity) : RenbeviaEntityResult<T>
    {
        public T Entity { get; set; } = entity;
    }

    public class ErrorRenbeviaEntityResult : RenbeviaEntityResult<T>
    {
        public string Error { get; set; }
        public HttpStatusCode StatusCode { get; set; }

        public ErrorRenbeviaEntityResult(HttpStatusCode statusCode, string error)
        {
            Error = error;
            StatusCode = statusCode;
        }

        public override string ToString() =>
            $"HTTP status {StatusCode}: {Error}";
    }
}
