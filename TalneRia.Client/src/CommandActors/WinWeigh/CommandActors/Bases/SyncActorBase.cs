/*
 * Base class for command actors that run one synchronous WinWeigh command and then stop. On
 * receiving the command message it stores the message and its sender, starts heartbeats and builds
 * the JSON command. It then runs an optional PreHandle check and, on success, sends a SyncCommand
 * with an expiry to the WinWeigh driver actor. The driver's completion, submission failure or skip
 * becomes a single CommandFinished reply to the original sender, after which the actor stops
 * itself.
 */
using System;
using System.Threading.Tasks;
using Akka.Actor;
using Newtonsoft.Json.Linq;
using TalneRia.Client.Actors;
using static TalneRia.Client.Actors.ActorMessages.CommandSupervisorMessages;
using TalneRia.Client.CommandActors.WinWeigh.ActorMessages.CommandHandlingMessages;
using TalneRia.Client.CommandActors.WinWeigh.ActorMessages.CommandMessages;
using TalneRia.Client.Commands;

namespace TalneRia.Client.CommandActors.WinWeigh.CommandActors.Bases
{
    public abstract class SyncActorBase<T> : WinWeighActorBase<T> where T : CommandBase
    {
        /// <summary>
        /// Set by Handle. The completion, failure and heartbeat handlers all report through these,
        /// so they rely on Handle having run first.
        /// </summary>
        private T _message;
        private IActorRef _commandSender;
        
        protected abstract JObject GetCommand(T msg);
        /// <summary>
        /// Turns the driver's raw response body into the result sent back with CommandFinished.
        /// </summary>
        protected abstract ResultCommandResponseBase InterpretResult(T message, string body);
        
        protected record PreHandleResult(bool IsSuccess, T Msg, string ErrorMsg);

        protected SyncActorBase() : base()
        {
            ReceiveAsync<T>(Handle);
            Receive<CommandSubmissionFailed>(msg => HandleCommandFailed(msg.Error));
            Receive<CommandSkipped>(msg => HandleCommandFailed(msg.Reason));
            Receive<CommandCompleted>(msg => HandleCommandCompleted(msg.Response));
            
            ForwardHeartbeats();
        }
        
        private async Task Handle(T msg)
        {
            _message = msg;
            _commandSender = Sender;
            this.StartHeartbeat(msg.MessageId);
            // The command is built before PreHandle runs, so the Msg that PreHandle returns does
            // not change what is sent.
            var command = GetCommand(msg);
            
            PreHandleResult preHandleResult;
            try
            {
                preHandleResult = await PreHandle(msg);
            }
            catch (Exception ex)
            {
                // An exception from PreHandle becomes an ordinary failure reply instead of
                // crashing the actor.
                preHandleResult = new PreHandleResult(false, msg, $"PreHandle failed: {ex.Message}");
            }
            if (preHandleResult.IsSuccess)
            {
                Context.ActorSelection("/user/winWeighDriver").Tell(new SyncCommand(command, ExpiryFromNow()));
            }
            else
            {
                HandleCommandFailed(preHandleResult.ErrorMsg ?? "PreHandle failed");
            }
        }
        
        /// <summary>
        /// The default always succeeds; subclasses override it to check preconditions before the
        /// command is sent.
        /// </summary>
        protected virtual Task<PreHandleResult> PreHandle(T msg)
        {
            return Task.FromResult(new PreHandleResult(true, msg, null));
        }
        
        private void HandleCommandCompleted(string response)
        {
            _commandSender.Tell(new CommandFinished(_message.MessageId, InterpretResult(_message, response)));
            Context.Stop(Self);
        }
        
        private void HandleCommandFailed(string error)
        {
            _commandSender.Tell(new CommandFinished(_message.MessageId, new FailedCommandResponse(error)));
            Context.Stop(Self);
        }
        
        private void ForwardHeartbeats()
        {
            Receive<CommandHeartbeat>(msg => this.HandleHeartbeat(msg, _commandSender));
        }

        /// <summary>
        /// Sends a standalone PARAMETER command with the usual expiry, e.g. ("A", "B", 5) becomes
        /// {"PARAMETER": ["A", "B", 5]}.
        /// </summary>
        protected void SetParameter(string deviceItem, string parameter, int value)
        {
            var command = new SyncCommand(new JObject()
            {
                {"PARAMETER", new JArray(){ deviceItem, parameter, value }}
            }, ExpiryFromNow(), true);
            
            Context.ActorSelection("/user/winWeighDriver").Tell(command);
        }
    }
}
