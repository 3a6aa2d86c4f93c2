/*
 * Serves a display page over HTTP. It asks the htmx driver actor for the display's rendered markup
 * and writes that HTML into the response.
 */
using System;
using System.Threading.Tasks;
using Akka.Actor;
using Microsoft.AspNetCore.Http;
using Serilog;
using TalneRia.Client.CommandActors.Htmx.ActorMessages.DisplayMarkupMessages;

namespace TalneRia.Client.CommandActors.Htmx.Driver;

public class GetDisplayHandler
{
    private readonly ActorSystem _actorSystem;

    public GetDisplayHandler(ActorSystem actorSystem)
    {
        _actorSystem = actorSystem;
    }

    public async Task HandleRequestAsync(HttpContext context, string displayName)
    {
        Log.Information("GET request for display {DisplayName}", displayName);
        
        // If the driver does not reply within five seconds, the Ask throws and no HTML is written.
        var replyMarkupForDisplay = await _actorSystem.ActorSelection("/user/htmxDriver")
                .Ask<ReplyMarkupForDisplay>(new GetMarkupForDisplay(displayName), TimeSpan.FromSeconds(5));
            
        await context.Response.WriteAsync(replyMarkupForDisplay.Html);
    }
}
