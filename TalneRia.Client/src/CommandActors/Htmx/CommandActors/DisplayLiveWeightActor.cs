/*
 * Shows a live weight reading in an htmx frame. When its command arrives, the actor registers the
 * frame with the /user/htmxDriver actor, starts a child actor for the subscribe sub-command and
 * switches to streaming. Each streamed value or finish message replaces _latestValue and sends a
 * PatchFrame whose markup is rebuilt from it, so the frame shows the last value received.
 */
using System.Globalization;
using System.Net;
using Akka.Actor;
using Akka.Event;
using Microsoft.AspNetCore.Html;
using Newtonsoft.Json.Linq;
using Serilog;
using TalneRia.Client.Actors;
using static TalneRia.Client.Actors.ActorMessages.CommandSupervisorMessages;
using TalneRia.Client.CommandActors.Htmx.ActorMessages.DriverMessages;
using TalneRia.Client.CommandActors.Htmx.CommandActors.Bases;
using TalneRia.Client.Commands;

namespace TalneRia.Client.CommandActors.Htmx.CommandActors
{
    public class DisplayLiveWeightActor : ActorBase<DisplayLiveWeightCommand>
    {
        /// <summary>
        /// Null until the first message arrives, which GetMarkup renders as the waiting text.
        /// </summary>
        private JValue? _latestValue = null;
        private readonly ICommandActorCreator _commandActorCreator;

        public DisplayLiveWeightActor(ICommandActorCreator commandActorCreator)
        {
            _commandActorCreator = commandActorCreator;
        }

        protected override void HandleCommand(DisplayLiveWeightCommand cmd)
        {
            // Sent before the subscription starts, so the first markup is the waiting text.
            Context.ActorSelection("/user/htmxDriver")
                .Tell(new RegisterFrameActor(cmd.MessageId, cmd.FrameName, GetMarkup()));
            var subCommand = cmd.SubscribeCommand;
            var actorType = _commandActorCreator.FindActorType(subCommand, null, null);

            if (actorType == null)
            {
                Log.Warning("No actor found for sub-command: {Command}", cmd);
                // The frame registered above is left with the waiting markup.
                Context.Stop(Self);
                return;
            }

            var subActor = Context.ActorOf(Akka.Actor.Props.Create(actorType), "subscription");
            
            subActor.Tell(cmd.SubscribeCommand);
            
            // After this, the actor handles only the two Streaming messages.
            Become(Streaming);
        }

        private void Streaming()
        {
            // Any CommandFinished is shown with the Error: prefix.
            Receive<CommandFinished>(Failed);
            Receive<StreamResult>(StreamResult);
        }
        private void Failed(CommandFinished finished)
        {
            // The subscription has ended, so the error text is pushed to the frame at once.
            _latestValue = new JValue("Error: " + finished.Result.ToJson());
            Context.ActorSelection("/user/htmxDriver")
                .Tell(new PatchFrame(_command.FrameName, GetMarkup(), null));
        }
        private void StreamResult(StreamResult streamed)
        {
            _latestValue = streamed.Result;
            Context.ActorSelection("/user/htmxDriver")
                .Tell(new PatchFrame(_command.FrameName, GetMarkup(), null));
        }


        private string GetMarkup()
        {
            // An integer held as a long uses the current culture's group separators, so 12345
            // becomes "12,345 kg" under en-US. Other values are HTML-encoded invariant strings.
            return _latestValue switch
            {
                JValue { Type: JTokenType.Integer, Value: long weight } => $"<h1>{weight:N0} kg</h1>",
                null => "<b>Waiting for weight</b>",
                _ => "<h1>" + WebUtility.HtmlEncode(_latestValue?.ToString(CultureInfo.InvariantCulture) ?? "-") + "</h1>"
            };
        }
    }
}
