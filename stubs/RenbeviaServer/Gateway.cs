// Stand-in for the gateway server (see README, "Stand-ins"): keeps the messages sent to devices,
// their callbacks and results in memory, and passes the messages to the connected gateway client
// through GatewayHub.
using System.Collections.Concurrent;
using System.Text.Json;
using Microsoft.AspNetCore.SignalR;
using Newtonsoft.Json.Linq;
using TalneRia.Shared;

namespace RenbeviaServer;

public class GatewayStore(IHubContext<GatewayHub> hub)
{
    public record Message(int Id, string User, JObject Body)
    {
        public JObject? Result { get; set; }
        public bool Finished { get; set; }
        public bool Received { get; set; }
        public List<JObject> Callbacks { get; } = [];
    }

    private int _lastMessageId;
    private int _lastCallbackId;
    public readonly ConcurrentDictionary<int, Message> Messages = new();

    /// <summary>
    /// The connection and reported client version of each signed-in user's gateway client.
    /// </summary>
    public readonly ConcurrentDictionary<string, string> Connections = new();
    public readonly ConcurrentDictionary<string, string> ClientVersions = new();

    public async Task<Message> Add(string user, JObject body)
    {
        var message = new Message(Interlocked.Increment(ref _lastMessageId), user, body);
        Messages[message.Id] = message;
        if (Connections.TryGetValue(user, out var connectionId))
        {
            await Deliver(hub.Clients.Client(connectionId), message);
        }
        return message;
    }

    /// <summary>
    /// Sends the message in the format the client's version reads: a JSON string for 1.x, JSON
    /// itself otherwise.
    /// </summary>
    public Task Deliver(IClientProxy client, Message message)
    {
        var format = ClientVersions.TryGetValue(message.User, out var version) && ClientVersionSupport.ValidateVersionString(version)
            ? ClientVersionSupport.FromVersion(version).MessageFormat
            : MessageFormat.Json;
        var text = message.Body.ToString(Newtonsoft.Json.Formatting.None);
        return format == MessageFormat.String
            ? client.SendAsync(MessageNames.ServerToClient.MESSAGE, message.Id, text)
            : client.SendAsync(MessageNames.ServerToClient.MESSAGE, message.Id, JsonDocument.Parse(text).RootElement);
    }

    public int AddCallback(Message message, JObject callback)
    {
        lock (message.Callbacks) message.Callbacks.Add(callback);
        return Interlocked.Increment(ref _lastCallbackId);
    }
}

public static class GatewayRoutes
{
    public static void MapGatewayRoutes(this WebApplication app)
    {
        var gateway = app.MapGroup("/api/gateway").RequireStandInUser();

        gateway.MapPost("/send-to-device", async (HttpRequest request, GatewayStore store) =>
        {
            var body = await request.ReadJson();
            return Results.Text((await store.Add((string)body["user"]!, (JObject)body["message"]!)).Id.ToString());
        });

        gateway.MapPost("/messages/{id:int}/callbacks", async (int id, HttpRequest request, GatewayStore store) =>
            store.Messages.TryGetValue(id, out var message)
                ? Results.Text(store.AddCallback(message, (JObject)await request.ReadJson()).ToString())
                : StandIn.Error(404, $"No message {id}"));

        gateway.MapGet("/messages/{id:int}/result", (int id, GatewayStore store) =>
            !store.Messages.TryGetValue(id, out var message) ? StandIn.Error(404, $"No message {id}")
            : message.Result is null ? StandIn.Error(404, $"No result yet for message {id}")
            : StandIn.Json(message.Result));

        app.MapHub<GatewayHub>("/api/gateway-hub");
    }
}

/// <summary>
/// The hub the gateway client connects to, signed in with its API key; it answers the
/// ClientToServer names of TalneRia.Shared.MessageNames.
/// </summary>
public class GatewayHub(Accounts accounts, GatewayStore store, DataStore data, ILogger<GatewayHub> log) : Hub
{
    private string UserId => (string)Context.Items["user"]!;

    public override async Task OnConnectedAsync()
    {
        var user = accounts.Authenticate(Context.GetHttpContext()!.Request);
        if (user is null)
        {
            Context.Abort();
            return;
        }

        Context.Items["user"] = user.Id;
        store.Connections[user.Id] = Context.ConnectionId;
        log.LogInformation("Gateway client of {User} connected", user.Id);
        foreach (var message in store.Messages.Values.Where(m => m.User == user.Id && !m.Received && !m.Finished).OrderBy(m => m.Id))
        {
            await store.Deliver(Clients.Caller, message);
        }
    }

    public override Task OnDisconnectedAsync(Exception? exception)
    {
        if (Context.Items.ContainsKey("user")) store.Connections.TryRemove(new(UserId, Context.ConnectionId));
        return Task.CompletedTask;
    }

    [HubMethodName(MessageNames.ClientToServer.EXTENDED_HEALTH_CHECK)]
    public ExtendedHealthCheckResult ExtendedHealthCheck(HealthCheckPayload payload)
    {
        var known = store.ClientVersions.ContainsKey(UserId);
        store.ClientVersions[UserId] = payload.Metadata.GatewayClientVersion;
        var toCancel = payload.ActiveCommandIds
            .Where(id => !store.Messages.TryGetValue(id, out var message) || message.Finished || message.User != UserId).ToList();
        return new ExtendedHealthCheckResult(known ? HealthCheckResult.ExistingConnection : HealthCheckResult.NewConnection, null, toCancel);
    }

    [HubMethodName(MessageNames.ClientToServer.MESSAGE_RECEIVED)]
    public void MessageReceived(int messageId)
    {
        if (store.Messages.TryGetValue(messageId, out var message)) message.Received = true;
    }

    /// <summary>
    /// Keeps the result; the answer's form follows the client's version (a status for 1.x).
    /// </summary>
    [HubMethodName(MessageNames.ClientToServer.SUBMIT_COMMAND_RESULT)]
    public object SubmitCommandResult(int messageId, string result)
    {
        var version = store.ClientVersions.GetValueOrDefault(UserId, "2.0");
        if (!store.Messages.TryGetValue(messageId, out var message) || message.User != UserId)
        {
            return Answer(version, messageId, SubmitCommandResultStatus.Forbidden);
        }

        message.Result = JObject.Parse(result);
        message.Finished = true;
        WriteLiveAttributes(message, message.Result);
        log.LogInformation("Result of message {MessageId}: {Result}", messageId, result);
        return Answer(version, messageId, SubmitCommandResultStatus.Success);
    }

    private static object Answer(string version, int messageId, SubmitCommandResultStatus status) =>
        ClientVersionSupport.FromVersion(version).SubmitCommandResultResponseFormat == SubmitCommandResultResponseFormat.Full
            ? new SubmitCommandResultResult(messageId, status, version)
            : status;

    [HubMethodName(MessageNames.ClientToServer.STREAM_COMMAND_RESULT)]
    public void StreamCommandResult(int messageId, string value)
    {
        if (store.Messages.TryGetValue(messageId, out var message) && message.User == UserId && !message.Finished)
        {
            var token = JToken.Parse(value);
            message.Result = new JObject { ["Result"] = token };
            WriteLiveAttributes(message, token);
        }
    }

    [HubMethodName(MessageNames.ClientToServer.COMMAND_HEARTBEAT)]
    public CommandHeartbeatResult CommandHeartbeat(int messageId) =>
        store.Messages.TryGetValue(messageId, out var message) && message.User == UserId && !message.Finished
            ? CommandHeartbeatResult.Success
            : CommandHeartbeatResult.CommandNotActive;

    /// <summary>
    /// A live-attribute callback puts the value into that attribute of its entity.
    /// </summary>
    private void WriteLiveAttributes(GatewayStore.Message message, JToken value)
    {
        List<JObject> callbacks;
        lock (message.Callbacks) callbacks = message.Callbacks.ToList();
        foreach (var callback in callbacks.Where(c => c["attribute"] is not null))
        {
            data.Update((string)callback["entityType"]!, (string)callback["entityId"]!,
                new JObject { [(string)callback["attribute"]!] = value.DeepClone() }, patch: true);
        }
    }
}
