/*
 * Actor that owns the live HTML of each named frame and pushes frame changes to browsers over
 * websockets. On start it queues an initialization message that spawns the initial command actors
 * listed by the templates. Each frame has at most one owning command actor, and a new owner
 * cancels the previous owner's command through the command supervisor. Browser connections are
 * tracked per display. Each frame change is stored in the templates and sent to every connection
 * of every display that contains the frame.
 */
using System;
using System.Collections.Generic;
using Akka.Actor;
using Akka.DependencyInjection;
using Serilog;
using TalneRia.Client.Actors;
using static TalneRia.Client.Actors.ActorMessages.CommandSupervisorMessages;
using TalneRia.Client.Commands;
using TalneRia.Client.CommandActors.Htmx.ActorMessages.DisplayMarkupMessages;
using TalneRia.Client.CommandActors.Htmx.ActorMessages.DriverMessages;
using TalneRia.Client.CommandActors.Htmx.ActorMessages.WebSocketMessages;

namespace TalneRia.Client.CommandActors.Htmx.Driver
{
    public class Driver : ReceiveActor
    {
        #region Messages
        
        public record InitializeDriverMessage;
        
        #endregion
    
        
        private readonly Templates _templates;
        private readonly ICommandActorCreator _commandActorCreator;
        
        /// <summary>
        /// Maps a frame name to its owner's command message id and actor. The id lets a replaced
        /// owner be cancelled, and the actor ref decides who may patch or replace the frame.
        /// </summary>
        private readonly Dictionary<string, (int MessageId, IActorRef ActorRef)> _frameCommandActors = new();
        /// <summary>
        /// Maps a display name to the connection ids of its open browser websockets, so one display
        /// can have several connections.
        /// </summary>
        private readonly Dictionary<string, List<string>> _displayWebsocketActors = new();
        /// <summary>
        /// Maps a connection id to the child actor that serves that websocket; frame updates are
        /// routed through this lookup.
        /// </summary>
        private readonly Dictionary<string, IActorRef> _webSocketActors = new();
        
        public Driver(Templates templates, ICommandActorCreator commandActorCreator)
        {
            _templates = templates;
            _commandActorCreator = commandActorCreator;
            
            Receive<InitializeDriverMessage>(Initialize);
            
            Receive<GetMarkupForDisplay>(GetMarkupForDisplay);
            Receive<RegisterFrameActor>(cmd => RegisterFrameActor(cmd.MessageId, cmd.FrameName, cmd.InitialHtml));
            Receive<DeregisterFrameActor>(cmd => DeregisterFrameActor(cmd.FrameName));
            Receive<PatchFrame>(cmd => PatchFrame(cmd.FrameName, cmd.InitialHtml, cmd.UpdateHtml));
            Receive<RegisterWebSocketMessage>(cmd => RegisterWebSocket(cmd.DisplayName, cmd.ConnectionId, cmd.WebSocket));
            Receive<DeregisterWebSocketMessage>(cmd => DeregisterWebSocket(cmd.DisplayName, cmd.ConnectionId));
            
            // Initialization is queued as an ordinary message rather than run inside the
            // constructor, so the initial actors are spawned during normal message processing.
            Self.Tell(new InitializeDriverMessage());
        }

        private void Initialize(InitializeDriverMessage cmd)
        {
            foreach (var (name, initialCommand) in _templates.GetInitialActors())
            {
                // A command with no matching actor type is logged and skipped, so one bad template
                // entry does not stop the others from starting.
                var commandType = _commandActorCreator.FindActorType(initialCommand);
                if (commandType is null)
                {
                    Log.Warning("No actor found for command: {Command}", initialCommand);
                    continue;
                }
                
                var props = DependencyResolver.For(Context.System).Props(commandType);
                // Each initial actor is a named child, e.g. name "clock" gives
                // "initial-actor-clock". Two entries with the same name would make ActorOf throw,
                // because child names must be unique.
                Context.ActorOf(props, $"initial-actor-{name}").Tell(initialCommand);
            }
        }

        private void GetMarkupForDisplay(GetMarkupForDisplay cmd)
        {
            var markup = _templates.RenderDisplayMarkup(cmd.DisplayName);
            // The reply goes back to the asking sender, which is how the Ask in GetDisplayHandler
            // completes.
            Sender.Tell(new ReplyMarkupForDisplay(markup), Self);
        }

        private void RegisterFrameActor(int messageId, string frameName, string initialHtml)
        {
            // A second registration for a frame first cancels the earlier owner's command by its
            // message id, then the new sender takes over.
            if (_frameCommandActors.TryGetValue(frameName, out var existingActor))
            {
                var (previousMessageId, _) = existingActor;
                Log.Information("RegisterFrameActor {MessageId} replacing a previous actor {PreviousMessageId}; going to cancel it", messageId, previousMessageId);
                Context.ActorSelection("/user/commandSupervisor")
                    .Tell(new CancelCommand(previousMessageId));
            }
            _frameCommandActors[frameName] = (messageId, Sender);
            // This runs after the ownership update, so the sender check in ReplaceFrame accepts
            // the new owner and its initial HTML reaches connected browsers.
            ReplaceFrame(frameName, initialHtml);
        }

        private void DeregisterFrameActor(string frameName)
        {
            // The frame is blanked before the mapping is removed. In the other order ReplaceFrame
            // would find no owner, reject the sender and leave the old HTML showing.
            ReplaceFrame(frameName, "");
            _frameCommandActors.Remove(frameName);
        }

        private void RegisterWebSocket(string displayName, string connectionId, System.Net.WebSockets.WebSocket webSocket)
        {
            if (!_displayWebsocketActors.ContainsKey(displayName))
            {
                _displayWebsocketActors[displayName] = [];
            }
            
            var props = WebsocketActor.Props(displayName, _templates, webSocket);
            var browserActor = Context.ActorOf(props);
            _displayWebsocketActors[displayName].Add(connectionId);
            _webSocketActors[connectionId] = browserActor;
            
            Log.Information("There are now {Count} websocket actors registered for display {DisplayName}", _displayWebsocketActors[displayName].Count, displayName);
        }

        private void DeregisterWebSocket(string displayName, string connectionId)
        {
            if (_displayWebsocketActors.TryGetValue(displayName, out var value))
            {
                value.Remove(connectionId);
            }
            
            // A known connection's child actor is stopped and dropped from the lookup; an unknown
            // connection id only logs a warning.
            if (_webSocketActors.TryGetValue(connectionId, out var actor))
            {
                Context.Stop(actor);
                _webSocketActors.Remove(connectionId);
                Log.Information("There are now {Count} websocket actors registered for display {DisplayName}", _displayWebsocketActors[displayName]?.Count, displayName);
            }
            else
            {
                Log.Warning("Tried to un-register websocket for display {DisplayName}, but no known connections", displayName);
            }
        }

        private void PatchFrame(string frameName, string initialHtml, string updateHtml)
        {
            // An unknown frame yields the default tuple with a null actor ref, so the check below
            // rejects any sender for it.
            var (_, registeredActor) = _frameCommandActors.GetValueOrDefault(frameName);
            if (!Sender.Equals(registeredActor))
            {
                Log.Error("Actor {Sender} tried to patch a frame {FrameName}, but it is not the registered actor for this frame", Sender.Path.ToString(), frameName);
                return;
            }

            // The initial HTML is stored even when a patch is sent, so browsers that load the
            // display later get the current state.
            _templates.SetInitialHtml(frameName, initialHtml);
            
            var subscribedDisplays = _templates.GetDisplaysContainingFrame(frameName);
            foreach (var display in subscribedDisplays)
            {
                foreach (var connectionId in _displayWebsocketActors.GetValueOrDefault(display.Name, []))
                {
                    var browserActor = _webSocketActors[connectionId];
                    // A non-null update is sent to existing browsers as a patch. Without one, the
                    // whole frame is resent from the initial HTML.
                    if (updateHtml is not null)
                    {
                        browserActor.Tell(new SendPatchToBrowsers(updateHtml));
                    }
                    else
                    {
                        browserActor.Tell(new SendUpdateToBrowsers(frameName, initialHtml));
                    }
                }
            }
        }
        
        /// <summary>
        /// Uses the same ownership check and fan-out as PatchFrame but always sends the full frame
        /// HTML; an empty string clears the frame.
        /// </summary>
        private void ReplaceFrame(string frameName, string html)
        {
            var (_, registeredActor) = _frameCommandActors.GetValueOrDefault(frameName); 
            if (!Sender.Equals(registeredActor))
            {
                Log.Error("Actor {Sender} tried to replace a frame {FrameName}, but it is not the registered actor for this frame", Sender.Path.ToString(), frameName);
                return;
            }
            
            Log.Information("Driver received new markup for frame {Name}", frameName);
            _templates.SetInitialHtml(frameName, html);
            
            var subscribedDisplays = _templates.GetDisplaysContainingFrame(frameName);
            foreach (var display in subscribedDisplays)
            {
                foreach (var connectionId in _displayWebsocketActors.GetValueOrDefault(display.Name, []))
                {
                    var browserActor = _webSocketActors[connectionId];
                    browserActor.Tell(new SendUpdateToBrowsers(frameName, html));
                }
            }
        }
    }
}
