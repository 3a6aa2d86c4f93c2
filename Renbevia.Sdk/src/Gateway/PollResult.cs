/*
 * Outcome of polling a message: the parsed JSON in Result on success, otherwise text in Error.
 */
using Newtonsoft.Json.Linq;

namespace Renbevia.Sdk.Gateway;

public class PollResult
{
    public bool Success { get; init; }
    public string Error { get; init; }

    public JObject Result { get; init; }
}
