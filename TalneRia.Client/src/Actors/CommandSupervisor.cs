using Akka.Actor;
using Akka.DependencyInjection;
using Akka.Event;
using Microsoft.Extensions.Options;
using Serilog;
using TalneRia.Client.CommandActors.CommonActors;
using TalneRia.Client.Commands;
using static TalneRia.Client.Actors.ActorMessages.CommandSupervisorMessages;

namespace TalneRia.Client.Actors;

/// <summary>
/// /user/commandSupervisor: runs each command from the server in its own child actor
/// "command-{messageId}" and passes results, streamed values and heartbeats on to the SignalR
/// actor.
/// </summary>
public class CommandSupervisor : ReceiveActor, IWithTimers
{
    private readonly ICommandActorCreator _commandActorCreator;
    /// <summary>
    /// This stays Nobody until RegisterSignalRActor arrives. Results forwarded before then are not
    /// delivered to the server.
    /// </summary>
    private IActorRef _signalRActor = ActorRefs.Nobody;

    public ITimerScheduler Timers { get; set; } = null!;

    public CommandSupervisor(ICommandActorCreator commandActorCreator, IOptions<GatewayClientOptions> options)
    {
        _commandActorCreator = commandActorCreator;

        Receive<RegisterSignalRActor>(msg => _signalRActor = msg.SignalRActor);
        Receive<ExecuteCommand>(Execute);
        // Results, streamed values and heartbeats from children go to the SignalR actor unchanged.
        Receive<CommandFinished>(msg => _signalRActor.Tell(msg));
        Receive<StreamResult>(msg => _signalRActor.Tell(msg));
        Receive<CommandHeartbeat>(msg => _signalRActor.Tell(msg));
        Receive<CancelCommand>(Cancel);
        Receive<CancelFinishedCommand>(msg => Log.Information("Command {MessageId} was cancelled", msg.MessageId));
        Receive<UnhandledMessage>(StopChildThatIgnoredCancel);
        Receive<HealthCheckRequest>(_ => _signalRActor.Tell(new HealthCheck(ActiveCommandIds())));
        // Each id goes through Cancel, so ids with no running child are answered with
        // CancelFinishedCommand. That reply goes to Self and is only logged.
        Receive<HealthCheckResponse>(msg => msg.CommandsToCancel.ForEach(id => Self.Tell(new CancelCommand(id))));
        Receive<CommandSubmissionConfirmed>(msg => Log.Debug("Result of command {MessageId} was confirmed", msg.MessageId));
        Receive<RetryCountExceeded>(msg => Log.Error("Result of command {MessageId} could not be submitted", msg.MessageId));

        Timers.StartPeriodicTimer("health-check", new HealthCheckRequest(), TimeSpan.FromSeconds(options.Value.HealthCheckIntervalSeconds));
    }

    /// <summary>
    /// The event stream carries UnhandledMessage from every actor in the system.
    /// StopChildThatIgnoredCancel keeps only the ones about its own children.
    /// </summary>
    protected override void PreStart() => Context.System.EventStream.Subscribe(Self, typeof(UnhandledMessage));

    private static string ChildName(int messageId) => $"command-{messageId}";

    /// <summary>
    /// Turns child names back into message ids, e.g. children command-7 and command-3 give [3, 7].
    /// Only ChildName creates children here, so int.Parse always gets digits.
    /// </summary>
    private List<int> ActiveCommandIds() =>
        Context.GetChildren().Select(child => child.Path.Name)
            .Where(name => name.StartsWith("command-"))
            .Select(name => int.Parse(name["command-".Length..]))
            .Order().ToList();

    private void Execute(ExecuteCommand msg)
    {
        // ActorOf throws for a name that is already taken. The check makes a repeated messageId a
        // logged no-op instead of a supervisor failure.
        if (!Context.Child(ChildName(msg.MessageId)).IsNobody())
        {
            Log.Warning("Command {MessageId} is already running", msg.MessageId);
            return;
        }

        CommandBase command;
        try
        {
            // A parse exception is reported as a failed command. If it escaped, the supervisor
            // would restart, and the default restart stops every running command child.
            command = CommandBase.Parse(msg.MessageId, msg.Message);
        }
        catch (Exception e)
        {
            _signalRActor.Tell(new CommandFinished(msg.MessageId, new FailedCommandResponse($"Invalid command: {e.Message}")));
            return;
        }

        // Null means no command actor is registered for this command type.
        var actorType = _commandActorCreator.FindActorType(command);
        if (actorType is null)
        {
            _signalRActor.Tell(new CommandFinished(msg.MessageId, new FailedCommandResponse($"No actor runs {command.GetType().Name}")));
            return;
        }

        // DependencyResolver fills the child's constructor from the service container. The parsed
        // command is the child's first message.
        Context.ActorOf(DependencyResolver.For(Context.System).Props(actorType), ChildName(msg.MessageId)).Tell(command);
    }

    private void Cancel(CancelCommand msg)
    {
        var child = Context.Child(ChildName(msg.MessageId));
        // The command is unknown or already finished: answer at once so the canceller is not left
        // waiting.
        if (child.IsNobody())
        {
            Sender.Tell(new CancelFinishedCommand(msg.MessageId));
            return;
        }
        child.Tell(msg);
    }

    /// <summary>
    /// A command actor that does not handle CancelCommand is stopped instead.
    /// </summary>
    private void StopChildThatIgnoredCancel(UnhandledMessage msg)
    {
        // Only a CancelCommand that one of this supervisor's own children left unhandled counts.
        // Other unhandled messages are ignored.
        if (msg.Message is CancelCommand cancel && msg.Recipient.Path.Parent.Equals(Self.Path))
        {
            Context.Stop(msg.Recipient);
            // The child is stopped before it can report, so the supervisor reports the
            // cancellation in its place.
            _signalRActor.Tell(new CommandFinished(cancel.MessageId, new FailedCommandResponse("Command was cancelled")));
        }
    }
}
