// Stand-in for the gateway server (see README, "Stand-ins"): keeps the messages sent to devices,
// their callbacks and their results in memory.
using System.Collections.Concurrent;
using Newtonsoft.Json.Linq;

namespace RenbeviaServer;

public class GatewayStore
{
    public record Message(int Id, string User, JObject Body)
    {
        public JObject? Result { get; set; }
        public List<JObject> Callbacks { get; } = [];
    }

    private int _lastMessageId;
    private int _lastCallbackId;
    public readonly ConcurrentDictionary<int, Message> Messages = new();

    public Message Add(string user, JObject body)
    {
        var message = new Message(Interlocked.Increment(ref _lastMessageId), user, body);
        Messages[message.Id] = message;
        return message;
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
        var gateway = app.MapGroup("/api/gateway").AddEndpointFilter(async (context, next) =>
            context.HttpContext.RequestServices.GetRequiredService<Accounts>().Authenticate(context.HttpContext.Request) is null
                ? Results.Unauthorized()
                : await next(context));

        gateway.MapPost("/send-to-device", async (HttpRequest request, GatewayStore store) =>
        {
            var body = await request.ReadJson();
            return Results.Text(store.Add((string)body["user"]!, (JObject)body["message"]!).Id.ToString());
        });

        gateway.MapPost("/messages/{id:int}/callbacks", async (int id, HttpRequest request, GatewayStore store) =>
            store.Messages.TryGetValue(id, out var message)
                ? Results.Text(store.AddCallback(message, (JObject)await request.ReadJson()).ToString())
                : StandIn.Error(404, $"No message {id}"));

        gateway.MapGet("/messages/{id:int}/result", (int id, GatewayStore store) =>
            !store.Messages.TryGetValue(id, out var message) ? StandIn.Error(404, $"No message {id}")
            : message.Result is null ? StandIn.Error(404, $"No result yet for message {id}")
            : StandIn.Json(message.Result));
    }
}
