using System.Net.WebSockets;
using System.Text;
using Akka.Actor;
using Serilog;
using TalneRia.Client.CommandActors.Htmx.ActorMessages.WebSocketMessages;

namespace TalneRia.Client.CommandActors.Htmx.Driver;

/// <summary>
/// One browser's websocket on a display: frame updates go out as htmx out-of-band swaps, patches
/// as they are. On start the browser gets every frame of the display as it is now.
/// </summary>
public class WebsocketActor : ReceiveActor
{
    private readonly string _displayName;
    private readonly Templates _templates;
    private readonly WebSocket _webSocket;

    public static Akka.Actor.Props Props(string displayName, Templates templates, WebSocket webSocket) =>
        Akka.Actor.Props.Create(() => new WebsocketActor(displayName, templates, webSocket));

    public WebsocketActor(string displayName, Templates templates, WebSocket webSocket)
    {
        _displayName = displayName;
        _templates = templates;
        _webSocket = webSocket;

        ReceiveAsync<SendUpdateToBrowsers>(msg => Send(Templates.FrameElement(msg.FrameName, msg.Html, outOfBand: true)));
        ReceiveAsync<SendPatchToBrowsers>(msg => Send(msg.Html));
    }

    protected override void PreStart()
    {
        foreach (var frame in _templates.GetFrames(_displayName))
        {
            Self.Tell(new SendUpdateToBrowsers(frame.FrameName, _templates.GetInitialHtml(frame.FrameName)));
        }
    }

    private async Task Send(string html)
    {
        if (_webSocket.State != WebSocketState.Open) return;
        try
        {
            await _webSocket.SendAsync(Encoding.UTF8.GetBytes(html), WebSocketMessageType.Text, true, CancellationToken.None);
        }
        catch (Exception e)
        {
            Log.Warning("Sending to a browser of display {DisplayName} failed: {Error}", _displayName, e.Message);
        }
    }
}
