using System.Net.WebSockets;

namespace TalneRia.Client.CommandActors.Htmx.ActorMessages.DriverMessages
{
    /// <summary>
    /// The sender takes over the frame for command MessageId and shows InitialHtml in it.
    /// </summary>
    public record RegisterFrameActor(int MessageId, string FrameName, string InitialHtml);

    public record DeregisterFrameActor(string FrameName);

    /// <summary>
    /// New frame HTML from its owner; connected browsers get UpdateHtml as a patch when it is
    /// given, the whole InitialHtml otherwise.
    /// </summary>
    public record PatchFrame(string FrameName, string InitialHtml, string? UpdateHtml);

    public record RegisterWebSocketMessage(string DisplayName, string ConnectionId, WebSocket WebSocket);

    public record DeregisterWebSocketMessage(string DisplayName, string ConnectionId);
}

namespace TalneRia.Client.CommandActors.Htmx.ActorMessages.DisplayMarkupMessages
{
    public record GetMarkupForDisplay(string DisplayName);

    public record ReplyMarkupForDisplay(string Html);
}

namespace TalneRia.Client.CommandActors.Htmx.ActorMessages.WebSocketMessages
{
    /// <summary>
    /// HTML that carries its own htmx out-of-band targets.
    /// </summary>
    public record SendPatchToBrowsers(string Html);

    /// <summary>
    /// The whole HTML of one frame.
    /// </summary>
    public record SendUpdateToBrowsers(string FrameName, string Html);
}

namespace TalneRia.Client.CommandActors.Htmx.ActorMessages.UserInteractionMessages
{
    /// <summary>
    /// The body of a browser's POST /message/{id}, for command actor command-{id}.
    /// </summary>
    public record InteractionReceived(string Body);
}
