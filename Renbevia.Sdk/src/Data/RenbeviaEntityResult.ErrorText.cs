/*
 * Adds a ToString to the error entity result that shows the HTTP status and its message.
 */
namespace Renbevia.Sdk.Data;

public abstract partial class RenbeviaEntityResult<TEntity>
{
    public partial class ErrorRenbeviaEntityResult
    {
        public override string ToString() =>
            $"HTTP status {StatusCode}: {Message}";
    }
}
