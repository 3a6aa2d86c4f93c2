using System;
using System.Runtime.Versioning;
using System.Threading.Tasks;
using Akka.Actor;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json.Linq;
using Serilog;
using TalneRia.Client.Actors.ActorMessages;
using static TalneRia.Client.Actors.ActorMessages.CommandSupervisorMessages;
using TalneRia.Client.CommandActors.WinWeigh.ActorMessages.CommandHandlingMessages;
using TalneRia.Client.CommandActors.WinWeigh.ActorMessages.CommandMessages;
using TalneRia.Client.CommandActors.WinWeigh.Driver;
using TalneRia.Client.Commands;


namespace TalneRia.Client.CommandActors.WinWeigh.CommandActors.Bases;
#pragma warning disable CA1416 // This call site is reachable on all platforms. 'MessageBind' is unsupported on: 'ios', 'maccatalyst', 'tvos'

/// <summary>
/// Команды, которые проходят по схеме "асинхронный сценарий". Способ ожидания результата - посылка команды в драйвер, а после этого Polling. 
/// Для того, чтобы отличить один запрос Polling от другого Polling после получения каждого ответа от драйвера ставим таймер на следующую итерацию
/// </summary>
/// <typeparam name="T"></typeparam>
[SupportedOSPlatform("windows")]
public abstract class AsyncActorBase<T> : WinWeighActorBase<T> where T : CommandBase
{
    /// <summary>
    /// Immutable type returned from PreHandle. Carries the message to continue with
    /// or an error message that should be returned to the caller and the actor stopped.
    /// </summary>
    protected record PreHandleResult(bool IsSuccess, T Msg, string ErrorMsg);
    protected T _message;
    private record PollSafetyTimeout;
    private int? _winWeighEventId;
    private record PollTrigger(int EventId, long Sequence);

    protected IActorRef _commandSender;
    protected readonly bool _disableCharsOptimization;

    /// <summary>
    /// Собрать команду в виде объекта, с учетом сообщения, т.е. после того, как я уже знаю обстановку в смысле команды, которые проходили
    /// </summary>
    /// <param name="msg"></param>
    /// <returns></returns>
    protected abstract JObject GetCommand(T msg);

    protected abstract ResultCommandResponseBase InterpretResult(T message, string body);

    /// <summary>
    /// Interval in milliseconds before the next Polling iteration after the previous result is obtained.
    /// </summary>
    protected abstract int PollingInterval { get; }

    private long _seqCounter;
    private long _latestPollSeq;

    /// <summary>
    /// Pre-increment, so the first sequence is 1 and _latestPollSeq's initial 0 matches no issued
    /// value.
    /// </summary>
    private long NextSeq() => ++_seqCounter;

    protected AsyncActorBase(IOptions<GatewayClientOptions> options)
    {
        _disableCharsOptimization = options.Value.DisableCharsOptimization;

        // Starting point: kick off PreHandle asynchronously and wait for its result
        Receive<T>(msg => StartPreHandle(msg));

        // PreHandle completed: pipe back as a regular message to stay within actor concurrency rules
        Receive<PreHandleResult>(result => HandlePreHandleResult(result));

        RegisterCustomReceivers();

        // default snippet - if I wish to get heartbeats from children
        ForwardHeartbeats();
    }

    private void StartPreHandle(T msg)
    {
        // Stored because later messages come from Self, timers or the driver, and the final reply
        // must reach the original requester.
        _commandSender = Sender;
        // Stays the first received message. InterpretResult and PostHandle get this one, even when
        // PreHandle passed on a different message.
        _message = msg;
        this.StartHeartbeat(msg.MessageId);

        // PipeTo delivers the outcome as a message, so actor state is never touched from the
        // task's thread. A faulted task becomes a failure result instead of being lost.
        PreHandle(msg)
            .PipeTo(Self, Sender,
                result => result,
                ex => new PreHandleResult(false, msg, $"PreHandle failed: {ex.Message}"));
    }

    private void HandlePreHandleResult(PreHandleResult preHandleResult)
    {
        if (preHandleResult.IsSuccess)
        {
            // Become replaces all receivers, so the re-sent message goes to Handle instead of
            // starting PreHandle again. The message may be the one PreHandle returned, not the
            // original.
            Become(PreHandleSucceededActor);
            Self.Tell(preHandleResult.Msg);
        }
        else
        {
            Return(new FailedCommandResponse(preHandleResult.ErrorMsg));
            Context.Stop(Self);
        }
    }

    private void PreHandleSucceededActor()
    {
        Receive<T>(msg => Handle(msg));

        Receive<CommandSubmitted>(msg =>
        {
            StartPolling(msg.EventId);
        });

        Receive<PollTrigger>(msg =>
        {
            Context.ActorSelection("/user/winWeighDriver")
                .Tell(new Poll(msg.EventId, ExpiryFromNow(), msg.Sequence));
            // Restarted for every Poll. If the driver does not answer within DriverReplyTimeout,
            // polling continues with a fresh sequence instead of stalling.
            Timers.StartSingleTimer("poll-safety", new PollSafetyTimeout(), DriverReplyTimeout);
        });

        Receive<PollNoResultYet>(msg =>
        {
            // Each poll reschedule issues a new sequence, so only the reply to the newest Poll may
            // start the next one. Without this check, a reply arriving after the safety timeout
            // would start a second polling chain next to the one already scheduled.
            if (msg.Sequence == _latestPollSeq)
            {
                ScheduleNextPoll();
            }
            // else: stale response from a Poll we already cancelled — ignore
        });

        Receive<PollSafetyTimeout>(_ =>
        {
            Log.Warning("No response from WinWeigh driver for poll {EventId}, re-scheduling",
                _winWeighEventId);
            ScheduleNextPoll();
        });

        Receive<CommandCompleted>(cmd =>
        {
            HandlePollCompleted(cmd.Response);
        });

        Receive<CommandSubmissionFailed>(msg =>
        {
            HandleCommandFailure(msg.Error);
        });

        Receive<CommandSkipped>(msg =>
        {
            HandleCommandFailure(msg.Reason);
        });

        Receive<PollFailed>(msg =>
        {
            HandlePollFailed(msg.Error);
        });

        Receive<CancelCommand>(Cancel);

        // Become drops every handler registered in the constructor, so custom receivers and
        // heartbeat forwarding must be registered again for this behavior.
        RegisterCustomReceivers();

        // default snippet - if I wish to get heartbeats from children
        ForwardHeartbeats();
    }


    private void Handle(T msg)
    {
        var cmd = GetCommand(msg);
        Context.ActorSelection("/user/winWeighDriver")
            .Tell(new AsyncCommand(cmd, ExpiryFromNow(), NextSeq()));
    }

    private void StartPolling(int eventId)
    {
        _winWeighEventId = eventId;
        _latestPollSeq = NextSeq();
        // The first poll waits a fixed 500 ms; later polls use PollingInterval.
        Timers.StartSingleTimer("poll",
            new PollTrigger(eventId, _latestPollSeq), TimeSpan.FromMilliseconds(500));
    }

    private void ScheduleNextPoll()
    {
        // The reply came in or the safety timer fired, so stop the safety timer. Otherwise it
        // could fire later and schedule an extra poll.
        Timers.Cancel("poll-safety");
        _latestPollSeq = NextSeq();
        Timers.StartSingleTimer("poll",
            new PollTrigger(_winWeighEventId!.Value, _latestPollSeq),
            TimeSpan.FromMilliseconds(PollingInterval));
    }

    protected void Return(ResultCommandResponseBase response)
    {
        // Reply first, then run PostHandle, then stop; nothing runs after the stop.
        _commandSender.Tell(new CommandFinished(_message.MessageId, response));
        PostHandle(_message);
        Context.Stop(Self);
    }

    private void Cancel(CancelCommand cancelCommand)
    {
        if (_winWeighEventId.HasValue)
        {
            var cmd = new JObject { ["CANCEL"] = new JArray { _winWeighEventId } };
            Context.ActorSelection("/user/winWeighDriver")
                .Tell(new SyncCommand(cmd, ExpiryFromNow(), throwIfNotConnected: true, NextSeq()));

            Sender.Tell(new CancelFinishedCommand(_message.MessageId));
            _commandSender.Tell(new CommandFinished(_message.MessageId, new FailedCommandResponse("Command was cancelled")));
            Context.Stop(Self);
        }
        else
        {
            // The driver event id is not known yet, so the CANCEL cannot be sent. Retry every 250
            // ms keeping the original sender; e.g. NrRetries 3 waits up to about 750 ms before
            // acknowledging, answering the requester and stopping without a CANCEL.
            if (cancelCommand.NrRetries <= 0)
            {
                Sender.Tell(new CancelFinishedCommand(_message.MessageId));
                _commandSender.Tell(new CommandFinished(_message.MessageId, new FailedCommandResponse("Command was cancelled")));
                Context.Stop(Self);
                return;
            }
            Timers.StartSingleTimer("cancel",
                cancelCommand with { NrRetries = cancelCommand.NrRetries - 1 },
                TimeSpan.FromMilliseconds(250), Sender);
        }
    }
    
    private void HandleCommandFailure(string error)
    {
        Return(new FailedCommandResponse(error));
    }

    private void HandlePollCompleted(string response)
    {
        Return(InterpretResult(_message, response));
    }

    private void HandlePollFailed(string error)
    {
        Return(new FailedCommandResponse(error));
    }

    /// <summary>
    /// Optional pre-handle step. Override in subclasses that need to do work before the actual
    /// command runs (e.g. reading the next load number from an external source).
    /// Return a successful PreHandleResult carrying the message to continue with, or a failure result to
    /// abort the command with an error back to the caller (actor stops after responding).
    /// The default implementation is a no-op that immediately succeeds with the original message.
    /// </summary>
    protected virtual Task<PreHandleResult> PreHandle(T msg) =>
        Task.FromResult(new PreHandleResult(true, msg, null));

    protected virtual void PostHandle(T msg)
    {
        
    }

    protected virtual void RegisterCustomReceivers()
    {
        
    }

    protected void ShowMessage(string deviceItem, string message)
    {
        // no try/catch as if this command is successful I don't want to cascade down to non-successful
        AttemptSetCharsBig(deviceItem, message);
            
        var cmd = new JObject { ["SET"] = new JArray(deviceItem, message)};
        Context.ActorSelection("/user/winWeighDriver").Tell(new SyncCommand(cmd, ExpiryFromNow(), throwIfNotConnected: true, NextSeq()));
    }

    protected void AttemptSetCharsSmall(string deviceItem, string text)
    {
        if(_disableCharsOptimization) return;

        var charsValue = WinWeighActorUtil.GetCharsParameterValueSmall(text);
        SetParameter(deviceItem, "CHARS", charsValue);
    }

    protected void AttemptSetCharsBig(string deviceItem, string text)
    {
        if(_disableCharsOptimization) return;
        
        var charsValue = WinWeighActorUtil.GetCharsParameterValueBig(text);
        SetParameter(deviceItem, "CHARS", charsValue);
    }

    protected void SetParameter(string deviceItem, string parameter, int value)
    {
        var cmd = new JObject { ["PARAMETER"] = new JArray(deviceItem, parameter, value) };
        Context.ActorSelection("/user/winWeighDriver").Tell(new SyncCommand(cmd, ExpiryFromNow(), throwIfNotConnected: true, NextSeq()));
    }

    /// <summary>
    /// Forward heartbeats back to the command sender.
    /// </summary>
    private void ForwardHeartbeats()
    {
        Receive<CommandHeartbeat>(msg =>
        {
            this.HandleHeartbeat(msg, _commandSender);
        });
    }
}
