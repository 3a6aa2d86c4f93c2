using Akka.Actor;
using TalneRia.Client.Actors;
using TalneRia.Client.Commands;

namespace TalneRia.Client.CommandActors.Htmx.CommandActors.Bases;

/// <summary>
/// Base of the htmx command actors: keeps the command in _command and hands it to HandleCommand.
/// </summary>
public abstract class ActorBase<T> : ReceiveActor, ICommandActor<T> where T : CommandBase
{
    protected T _command = null!;

    protected ActorBase()
    {
        Receive<T>(command =>
        {
            _command = command;
            HandleCommand(command);
        });
    }

    protected abstract void HandleCommand(T cmd);
}
