/*
 * Base for actors that run one typed command by polling the driver actor at /user/winWeighDriver.
 * A received command starts a heartbeat timer and an asynchronous PreHandle, whose result is piped
 * back to this actor. On failure the error goes to the requester and the actor stops. On success
 * the actor switches to a second behaviour and re-sends the command to itself. There each poll
 * sends a SyncCommand, each reply re-arms the poll timer, and converted values go to the subclass,
 * which finishes by calling Return.
 */
using Akka.Actor;
using Newtonsoft.Json.Linq;
using TalneRia.Client.Actors;
using static TalneRia.Client.Actors.ActorMessages.CommandSupervisorMessages;
using TalneRia.Client.CommandActors.WinWeigh.ActorMessages.CommandHandlingMessages;
using TalneRia.Client.CommandActors.WinWeigh.ActorMessages.CommandMessages;
using TalneRia.Client.CommandActors.WinWeigh.Driver;
using TalneRia.Client.Commands;

namespace TalneRia.Client.CommandActors.WinWeigh.CommandActors.Bases;

/// <summary>
/// Provides a base class for subscribing to WinWeigh device changes (eg. SGCT.Value) with support for polling and pre-handle operations.
/// </summary>
[DeviceDriver("winweigh")]
public abstract class SubscribeActorBase<T> : ReceiveActor, ICommandActor<T>, IWithTimers
    where T : TypedCommandBase
{
    /// <summary>
    /// Delay in milliseconds from the start of handling, or from each received result, to the next
    /// poll.
    /// </summary>
    protected abstract int PollingInterval { get; }

    protected abstract JObject GetCommand(T msg);

    protected abstract void ResultReceived(JValue result);

    protected T Message { get; private set; }

    /// <summary>
    /// Captured from the first command's Sender. Later messages come from Self or the driver, so
    /// replies and heartbeats must go to this saved reference.
    /// </summary>
    protected IActorRef _commandSender { get; private set; }

    /// <summary>
    /// Built once by GetCommand in Handle and resent unchanged on every poll.
    /// </summary>
    private JObject _command;

    public ITimerScheduler Timers { get; set; }

    protected SubscribeActorBase()
    {
        Receive<T>(StartPreHandle);
        Receive<PreHandleResult>(HandlePreHandleResult);

        RegisterCustomReceivers();
        // Also registered in the first behaviour, so heartbeats are forwarded while PreHandle
        // runs.
        ForwardHeartbeats();
    }

    private void StartPreHandle(T msg)
    {
        _commandSender = Sender;
        Message = msg;

        // Start the heartbeat for this command
        Timers.StartPeriodicTimer(
            "heartbeat",
            new CommandHeartbeat(msg.MessageId),
            HeartbeatExtensions.Interval);

        // Either the task's result or a failed PreHandleResult built from the exception arrives
        // back at Self.
        PreHandle(msg).PipeTo(
            Self,
            Sender,
            result => result,
            ex => new PreHandleResult(false, msg, $"PreHandle failed: {ex.Message}")
        );
    }

    private void HandlePreHandleResult(PreHandleResult preHandleResult)
    {
        if (preHandleResult.IsSuccess)
        {
            // Become replaces the handlers, so the command re-sent to Self reaches Handle instead
            // of StartPreHandle.
            Become(PreHandleSucceededActor);
            Self.Tell(preHandleResult.Msg);
        }
        else
        {
            _commandSender.Tell(new CommandFinished(preHandleResult.Msg.MessageId, new FailedCommandResponse(preHandleResult.ErrorMsg)));
            Context.Stop(Self);
        }
    }

    private void PreHandleSucceededActor()
    {
        Receive<T>(Handle);
        Receive<PollCommand>(Poll);
        Receive<CommandCompleted>(msg =>
        {
            ResultReceived(msg.Response);
        });
        Receive<CommandSubmissionFailed>(msg =>
        {
            HandleCommandFailure(msg.Error);
        });
        Receive<CancelCommand>(OnCancel);

        // Become discards the earlier registrations, so custom receivers and heartbeat forwarding
        // are registered again.
        RegisterCustomReceivers();
        ForwardHeartbeats();
    }

    #region New handler overridables

    protected virtual void OnCancel(CancelCommand cmd)
    {
        Context.Stop(Self);
    }

    protected virtual Task<PreHandleResult> PreHandle(T msg)
    {
        return Task.FromResult(new PreHandleResult(true, msg));
    }

    protected virtual void PostHandle(T msg)
    {
    }

    protected virtual void RegisterCustomReceivers()
    {
        // No-op by default
    }

    protected virtual void PrePollStart()
    {
        // No-op by default
    }

    #endregion New handler overridables

    #region Private

    private void Handle(T msg)
    {
        Message = msg;
        _command = GetCommand(msg);

        PrePollStart();
        // Starting a timer under the same "poll" key replaces any pending one, so at most one poll
        // is scheduled.
        Timers.StartSingleTimer("poll", new PollCommand(), TimeSpan.FromMilliseconds(PollingInterval));
    }

    private void Poll(PollCommand msg)
    {
        Context.ActorSelection("/user/winWeighDriver").Tell(new SyncCommand(_command, false));
    }

    private void HandleCommandFailure(string error)
    {
        _commandSender.Tell(new CommandFinished(Message.MessageId, new FailedCommandResponse(error)));
        Context.Stop(Self);
    }

    /// <summary>
    /// The next poll is scheduled before conversion, so polling continues even when a value cannot
    /// be converted.
    /// </summary>
    private void ResultReceived(string response)
    {
        // Restart the timer at the moment the result is received
        // This ensures that the timer is not affected by the time it takes to process the result
        Timers.StartSingleTimer("poll", new PollCommand(), TimeSpan.FromMilliseconds(PollingInterval));

        var result = ResponseUtil
            .ConvertResult(Message.DataType, response);
        // The converted JValue goes to the abstract ResultReceived overload, which is chosen by
        // argument type.
        result.IfRight(
                ResultReceived
            );
        result.IfLeft(error =>
            {
                // Only conversion errors mentioning ResponseUtil.Unknown end the command. Any
                // other error is ignored, and the next poll tries again.
                if( error.Contains($"Could not convert {ResponseUtil.Unknown}") )
                {
                    _commandSender.Tell(new CommandFinished(Message.MessageId, new FailedCommandResponse(error)));
                    Context.Stop(Self);
                }
            });
    }

    /// <summary>
    /// Called by subclasses to finish: reply to the original sender, run PostHandle, then stop,
    /// which also ends the timers.
    /// </summary>
    protected void Return(ResultCommandResponseBase response)
    {
        _commandSender.Tell(new CommandFinished(Message.MessageId, response));
        PostHandle(Message);
        Context.Stop(Self);
    }

    protected void ShowMessage(string deviceItem, string message)
    {
        var deviceDriver = Context.ActorSelection("/user/winWeighDriver");

        // A SET request whose array holds the device item followed by the text.
        var command = new JObject()
        {
            { "SET", new JArray() { deviceItem, message } }
        };

        deviceDriver.Tell(new SyncCommand(command, true));
    }

    private void ForwardHeartbeats()
    {
        Receive<CommandHeartbeat>(msg =>
        {
            _commandSender?.Tell(msg);
        });
    }

    #endregion Private

    /// <summary>
    /// ErrorMsg is only filled for failures; successful results leave it null.
    /// </summary>
    protected record PreHandleResult(bool IsSuccess, T Msg, string ErrorMsg = null);

    private record PollCommand();
}
