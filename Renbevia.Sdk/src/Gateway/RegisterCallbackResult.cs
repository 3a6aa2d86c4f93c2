/*
 * Outcome of registering a callback: its id on success, otherwise text in Error.
 */
namespace Renbevia.Sdk.Gateway;

public class RegisterCallbackResult
{
    public bool Success { get; init; }
    public string Error { get; init; }

    public int CallbackId { get; init; }
}
