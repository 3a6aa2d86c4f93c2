// Stand-in for the Renbevia server's templates and e-mail (see README, "Stand-ins"): templates come
// from renbeviaserver.json, and a sent message is only logged and kept, never delivered.
using System.Collections.Concurrent;
using Newtonsoft.Json.Linq;

namespace RenbeviaServer;

public static class EmailRoutes
{
    public static readonly ConcurrentQueue<JObject> SentMessages = new();

    public static void MapEmailRoutes(this WebApplication app)
    {
        app.MapPost("/api/templates/render", async (string templateName, HttpRequest request, Accounts accounts, StandInSettings settings) =>
        {
            if (accounts.Authenticate(request) is null) return Results.Unauthorized();
            if (!settings.Templates.TryGetValue(templateName, out var template)) return StandIn.Error(404, $"No template {templateName}");

            var model = await request.ReadJson() as JObject ?? [];
            var rendered = model.Properties().Aggregate(template, (text, p) =>
                text.Replace("{{" + p.Name + "}}", p.Value is JValue value ? value.ToString() : p.Value.ToString()));
            return Results.Text(rendered);
        });

        app.MapPost("/api/email/send", async (HttpRequest request, Accounts accounts, ILogger<EmailMessageLog> log) =>
        {
            if (accounts.Authenticate(request) is null) return Results.Unauthorized();
            var message = (JObject)await request.ReadJson();
            if (message["To"] is not JArray { Count: > 0 })
            {
                return StandIn.Json(new { Code = "validation", Key = "to", Message = "At least one recipient is required" }, 400);
            }

            SentMessages.Enqueue(message);
            log.LogInformation("E-mail to {To}: {Subject}", string.Join(", ", message["To"]!), (string?)message["Subject"]);
            return Results.Ok();
        });
    }

    public class EmailMessageLog;
}
