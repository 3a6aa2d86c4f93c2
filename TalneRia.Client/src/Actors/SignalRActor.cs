using System.Reflection;
using System.Text.Json;
using Akka.Actor;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.Extensions.Options;
using Serilog;
using TalneRia.Client.Commands;
using TalneRia.Shared;
using static TalneRia.Client.Actors.ActorMessages.CommandSupervisorMessages;

namespace TalneRia.Client.Actors;

/// <summary>
/// Holds the SignalR connection to the gateway server: commands come in as ServerToClient.MESSAGE
/// and go to the command supervisor; results, streamed values, heartbeats and health checks go out
/// under the ClientToServer names.
/// </summary>
public class SignalRActor : ReceiveActor, IWithTimers
{
    public const int SubmitRetries = 3;
    public static readonly TimeSpan RetryDelay = TimeSpan.FromSeconds(2);
    public static readonly string ClientVersion = typeof(SignalRActor).Assembly.GetName().Version!.ToString(3);

    /// <summary>
    /// Messages this actor sends only to itself, mostly through PipeTo.
    /// </summary>
    private record Connect;
    private record Connected;
    private record ConnectFailed(Exception Error);
    private record SubmitFailed(CommandFinished Finished, int Attempt, Exception Error);
    private record Submit(CommandFinished Finished, int Attempt);

    private readonly HubConnection _connection;
    private readonly IActorRef _commandSupervisor;

    public ITimerScheduler Timers { get; set; } = null!;

    public SignalRActor(GatewayTarget target, IActorRef commandSupervisor)
    {
        _commandSupervisor = commandSupervisor;
        _connection = new HubConnectionBuilder()
            .WithUrl(new Uri(new Uri(target.ServerUrl.TrimEnd('/') + "/"), "gateway-hub"),
                options => options.Headers["Authorization"] = "ApiKey " + target.ApiKey)
            .WithAutomaticReconnect()
            .Build();

        // SignalR callbacks run outside the actor, where Self is not available, so the reference
        // is captured here.
        var self = Self;
        // The server sends the message as a JSON string (MessageFormat.String) or as JSON itself.
        _connection.On<int, JsonElement>(MessageNames.ServerToClient.MESSAGE, (messageId, message) =>
            self.Tell(new ExecuteCommand(messageId, message.ValueKind == JsonValueKind.String ? message.GetString()! : message.GetRawText())));
        // After a reconnect, Connected triggers a health check so server and client agree again on
        // the running commands.
        _connection.Reconnected += _ => { self.Tell(new Connected()); return Task.CompletedTask; };
        // Once the automatic reconnect gives up, the connection closes: connect again as at the start.
        _connection.Closed += error => { self.Tell(new ConnectFailed(error ?? new Exception("The connection closed"))); return Task.CompletedTask; };

        // PipeTo turns the task's outcome into a message. The actor keeps handling messages while
        // StartAsync runs.
        Receive<Connect>(_ => _connection.StartAsync().PipeTo(Self, success: () => new Connected(), failure: e => new ConnectFailed(e)));
        Receive<Connected>(_ =>
        {
            Log.Information("Connected to the gateway server {Url}", target.ServerUrl);
            _commandSupervisor.Tell(new HealthCheckRequest());
        });
        Receive<ConnectFailed>(msg =>
        {
            Log.Warning("Connecting to the gateway server {Url} failed: {Error}", target.ServerUrl, msg.Error.Message);
            // Retries every 2 s with no limit. The fixed key "connect" replaces a pending retry
            // instead of stacking another one.
            Timers.StartSingleTimer("connect", new Connect(), RetryDelay);
        });

        Receive<ExecuteCommand>(msg =>
        {
            // The server is told of receipt before the command is handed on, independent of
            // whether it later parses.
            _connection.InvokeAsync(MessageNames.ClientToServer.MESSAGE_RECEIVED, msg.MessageId);
            _commandSupervisor.Tell(msg);
        });
        // Attempts count from 1.
        Receive<CommandFinished>(msg => Self.Tell(new Submit(msg, 1)));
        Receive<Submit>(msg => _connection
            .InvokeAsync<SubmitCommandResultResult>(MessageNames.ClientToServer.SUBMIT_COMMAND_RESULT, msg.Finished.MessageId, msg.Finished.Result.ToJson())
            .PipeTo(Self, success: result => new CommandSubmissionConfirmed(result.MessageId),
                failure: e => new SubmitFailed(msg.Finished, msg.Attempt, e)));
        Receive<CommandSubmissionConfirmed>(msg => _commandSupervisor.Tell(msg));
        Receive<SubmitFailed>(msg =>
        {
            Log.Warning("Submitting the result of command {MessageId} failed: {Error}", msg.Finished.MessageId, msg.Error.Message);
            // With SubmitRetries = 3, attempts 1, 2 and 3 are made 2 s apart. After that the
            // supervisor gets RetryCountExceeded and the result is dropped.
            if (msg.Attempt >= SubmitRetries)
            {
                _commandSupervisor.Tell(new RetryCountExceeded(msg.Finished.MessageId));
                return;
            }
            // The key includes the message id, so retries of different commands do not replace one
            // another.
            Timers.StartSingleTimer($"submit-{msg.Finished.MessageId}", new Submit(msg.Finished, msg.Attempt + 1), RetryDelay);
        });
        // Failures of heartbeats and health checks arrive here through PipeTo and are only logged.
        Receive<Status.Failure>(msg => Log.Warning("A call to the gateway server failed: {Error}", msg.Cause.Message));

        // SendAsync expects no answer from the server, so streamed values are neither confirmed
        // nor retried.
        Receive<StreamResult>(msg => _connection.SendAsync(MessageNames.ClientToServer.STREAM_COMMAND_RESULT,
            msg.MessageId, msg.Result.ToString(Newtonsoft.Json.Formatting.None)));
        Receive<CommandHeartbeat>(msg => _connection
            .InvokeAsync<CommandHeartbeatResult>(MessageNames.ClientToServer.COMMAND_HEARTBEAT, msg.MessageId)
            .PipeTo(Self, success: result => (result, msg.MessageId), failure: e => new Status.Failure(e)));
        // A command that the server no longer knows is cancelled.
        Receive<(CommandHeartbeatResult Result, int MessageId)>(msg =>
        {
            if (msg.Result == CommandHeartbeatResult.CommandNotActive) _commandSupervisor.Tell(new CancelCommand(msg.MessageId));
        });
        Receive<HealthCheck>(msg => _connection
            .InvokeAsync<ExtendedHealthCheckResult>(MessageNames.ClientToServer.EXTENDED_HEALTH_CHECK,
                new HealthCheckPayload(new ClientMetadata(Environment.MachineName, ClientVersion), msg.ActiveCommandIds))
            .PipeTo(Self, success: result => new HealthCheckResponse(result.CommandsToCancel),
                failure: e => new Status.Failure(e)));
        Receive<HealthCheckResponse>(msg => _commandSupervisor.Tell(msg));
    }

    protected override void PreStart()
    {
        // Registers before connecting, so the supervisor can forward results as soon as commands
        // arrive.
        _commandSupervisor.Tell(new RegisterSignalRActor(Self));
        Self.Tell(new Connect());
    }

    protected override void PostStop() => _connection.DisposeAsync();
}
