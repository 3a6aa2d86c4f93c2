using Akka.Actor;
using Microsoft.Extensions.Options;
using Newtonsoft.Json.Linq;
using TalneRia.Client.CommandActors.WinWeigh.CommandActors.Bases;
using TalneRia.Client.Commands;

namespace TalneRia.Client.CommandActors.WinWeigh.CommandActors;

/// <summary>
/// The terminal's reply to a WinWeigh command.
/// </summary>
public record WinWeighResult(string Response) : ResultCommandResponseBase;

/// <summary>
/// One terminal command, e.g. {"GET": ["SGCT.Value"]} or {"SET": ["DISPLAY", "Hello"]}, answered
/// at once.
/// </summary>
public class WinWeighSyncCommand : CommandBase
{
    public JObject Command { get; set; } = [];
}

public class WinWeighSyncActor : SyncActorBase<WinWeighSyncCommand>
{
    protected override JObject GetCommand(WinWeighSyncCommand msg) => msg.Command;

    protected override ResultCommandResponseBase InterpretResult(WinWeighSyncCommand message, string body) => new WinWeighResult(body);
}

/// <summary>
/// A terminal command run asynchronously: the terminal gives an event id, which is polled until
/// the result is ready; cancelling sends CANCEL. DisplayItem and Message, when set, are shown
/// once it has finished.
/// </summary>
public class WinWeighAsyncCommand : CommandBase
{
    public JObject Command { get; set; } = [];
    public string? DisplayItem { get; set; }
    public string? Message { get; set; }
}

public class WinWeighAsyncActor(IOptions<GatewayClientOptions> options) : AsyncActorBase<WinWeighAsyncCommand>(options)
{
    protected override int PollingInterval => 250;

    protected override JObject GetCommand(WinWeighAsyncCommand msg) => msg.Command;

    protected override ResultCommandResponseBase InterpretResult(WinWeighAsyncCommand message, string body) => new WinWeighResult(body);

    protected override void PostHandle(WinWeighAsyncCommand msg)
    {
        if (msg is { DisplayItem: { } item, Message: { } text }) ShowMessage(item, text);
    }
}

/// <summary>
/// Reads Item every PollingInterval ms and streams each value, converted to DataType, to the
/// command's sender.
/// </summary>
public class WinWeighSubscribeCommand : TypedCommandBase
{
    public string Item { get; set; } = "SGCT.Value";
    public int PollingInterval { get; set; } = 500;
}

public class WinWeighSubscribeActor : SubscribeActorBase<WinWeighSubscribeCommand>
{
    protected override int PollingInterval => Message.PollingInterval;

    protected override JObject GetCommand(WinWeighSubscribeCommand msg) => new() { ["GET"] = new JArray(msg.Item) };

    protected override void ResultReceived(JValue result) => _commandSender.Tell(new StreamResult(Message.MessageId, result));
}
