using System.Collections.Generic;
using Akka.Actor;
using TalneRia.Client.Commands;

namespace TalneRia.Client.Actors.ActorMessages;

/// <summary>
/// Message records for the command supervisor. Records compare by value, but the List fields in
/// HealthCheck and HealthCheckResponse compare by reference, not by their contents.
/// </summary>
public static class CommandSupervisorMessages
{
    /// <summary>
    ///     Register the SignalR hub proxy with the command supervisor
    /// </summary>
    public record RegisterSignalRActor(IActorRef SignalRActor);

    /// <summary>
    ///     Send a command to be executed by the command actor
    /// </summary>
    public record ExecuteCommand(int MessageId, string Message);

    /// <summary>
    ///     Command finished reply
    /// </summary>
    public record CommandFinished(int MessageId, ResultCommandResponseBase Result);

    /// <summary>
    ///     Start Streaming the video capture
    /// </summary>
    public record StartStream(int MessageId);

    /// <summary>
    /// NrRetries defaults to 0, so a cancel can be sent without giving a count.
    /// </summary>
    public record CancelCommand(int MessageId, int NrRetries = 0);
    
    public record CancelFinishedCommand(int MessageId);

    /// <summary>
    ///     Heartbeat message for ongoing commands to the command supervisor
    /// </summary>
    public record CommandHeartbeat(int MessageId);

    /// <summary>
    ///     Each command will trigger it's own Poll stream scheduler
    /// </summary>
    public record PollStreamCommand(int MessageId, PollSource Source);
    
    /// <summary>
    /// Has no members, so all instances compare equal.
    /// </summary>
    public record HealthCheckRequest;
   
    /// <summary>
    /// Local health check of currently executing commands
    /// </summary>
    public record HealthCheck(List<int> ActiveCommandIds);
    
    /// <summary>
    /// Command IDs to cancel
    /// </summary>
    public record HealthCheckResponse(List<int> CommandsToCancel);
    
    /// <summary>
    /// Identifies the command by its MessageId.
    /// </summary>
    public record RetryCountExceeded(int MessageId);
    
    public record CommandSubmissionConfirmed(int MessageId);
}
