using Akka.Actor;
using static TalneRia.Client.Actors.ActorMessages.CommandSupervisorMessages;

namespace TalneRia.Client;

/// <summary>
/// A running command tells the server it is alive: a CommandHeartbeat to itself every 10 s, which
/// it forwards to the command's sender (the command supervisor).
/// </summary>
public static class HeartbeatExtensions
{
    public static readonly TimeSpan Interval = TimeSpan.FromSeconds(10);

    public static void StartHeartbeat(this IWithTimers actor, int messageId) =>
        actor.Timers.StartPeriodicTimer("heartbeat", new CommandHeartbeat(messageId), Interval);

    public static void HandleHeartbeat(this IWithTimers actor, CommandHeartbeat heartbeat, IActorRef commandSender) =>
        commandSender?.Tell(heartbeat);
}
