/*
 * Outcome of sending a message: its id on success, otherwise text in Error.
 */
namespace Renbevia.Sdk.Gateway;

public class SendMessageResult
{
    public bool Success { get; init; }
    public string Error { get; init; }

    public int MessageId { get; init; }
}
