/*
 * Receives browser posts and forwards each request body, read as text, to the running command
 * actor whose message id ends the request path.
 */
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Akka.Actor;
using Microsoft.AspNetCore.Http;
using Serilog;
using TalneRia.Client.CommandActors.Htmx.ActorMessages.UserInteractionMessages;

namespace TalneRia.Client.CommandActors.Htmx.Driver;

public class PostToMessageHandler
{
    private readonly ActorSystem _actorSystem;

    public PostToMessageHandler(ActorSystem actorSystem)
    {
        _actorSystem = actorSystem;
    }

    public async Task HandleRequestAsync(HttpContext context)
    {
        var path = context.Request.Path.Value;
        Log.Information("Received post message at path {Path}", path);

        // The id is the last path segment, e.g. "/post/42" gives 42; a non-numeric segment makes
        // int.Parse throw.
        var messageId = int.Parse(path[(path.LastIndexOf('/')+1)..]);
        Log.Information("Message ID = {MessageId}", messageId);

        var body = await new StreamReader(context.Request.Body, Encoding.UTF8).ReadToEndAsync();

        // The handler does not wait for the command actor, and a selection that matches no actor
        // delivers nothing.
        _actorSystem.ActorSelection("/user/commandSupervisor/command-" + messageId)
            .Tell(new InteractionReceived(body));
    }
}
