using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TalneRia.Client.Commands;

/// <summary>
/// The result of a command, submitted to the gateway server as JSON.
/// </summary>
public abstract record ResultCommandResponseBase
{
    public string ToJson() => JsonConvert.SerializeObject(this, GetType(), new JsonSerializerSettings());
}

public record FailedCommandResponse(string Error) : ResultCommandResponseBase;

/// <summary>
/// One value streamed by a subscription command while it runs.
/// </summary>
public record StreamResult(int MessageId, JValue Result);

/// <summary>
/// Where a polled stream comes from; video streaming has no source in this client.
/// </summary>
public record PollSource;
