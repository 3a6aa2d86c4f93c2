/*
 * Orders queued messages by priority for an Akka.NET stable priority mailbox, where lower numbers
 * dequeue first and equal numbers keep arrival order.
 */
using Akka.Configuration;
using Akka.Dispatch;
using TalneRia.Client.CommandActors.WinWeigh.ActorMessages.CommandMessages;
using Settings = Akka.Actor.Settings;

namespace TalneRia.Client.CommandActors.WinWeigh.Driver;

public class WinWeighDriverMailbox : UnboundedStablePriorityMailbox
{
    public WinWeighDriverMailbox(Settings settings, Config config) : base(settings, config)
    {
    }

    protected override int PriorityGenerator(object message)
    {
        int priority;
        switch (message)
        {
            // A value of 0 puts initialization ahead of any command or poll carrying a higher
            // priority.
            case InitializeDriverMessage:
                priority = 0;
                break;
            case SyncCommand syncCommand:
                priority = syncCommand.Priority;
                break;
            case AsyncCommand asyncCommand:
                priority = asyncCommand.Priority;
                break;
            case Poll poll:
                priority = poll.Priority;
                break;
            // Unrecognized messages get 2, so they go after a priority-1 command but before a
            // priority-3 one.
            default:
                priority = 2;
                break;
        }

        return priority;
    }
}
