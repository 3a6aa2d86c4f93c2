using System.Reflection;
using TalneRia.Client.Commands;

namespace TalneRia.Client.Actors;

/// <summary>
/// An actor that runs one command of type T: it receives the command, replies CommandFinished to
/// its sender and stops.
/// </summary>
public interface ICommandActor<T> where T : CommandBase;

/// <summary>
/// Names the device driver a command actor works through.
/// </summary>
[AttributeUsage(AttributeTargets.Class, Inherited = true)]
public class DeviceDriverAttribute(string name) : Attribute
{
    public string Name { get; } = name;
}

public interface ICommandActorCreator
{
    /// <summary>
    /// The actor type that runs the command, or null. A device driver name narrows the choice to
    /// the actors of that driver; the assembly to search defaults to the client's.
    /// </summary>
    Type? FindActorType(CommandBase command, string? deviceDriver = null, Assembly? assembly = null);
}

public class CommandActorCreator : ICommandActorCreator
{
    public Type? FindActorType(CommandBase command, string? deviceDriver = null, Assembly? assembly = null)
    {
        var actorInterface = typeof(ICommandActor<>).MakeGenericType(command.GetType());
        return (assembly ?? typeof(CommandActorCreator).Assembly).GetTypes()
            .Where(type => type is { IsAbstract: false, IsGenericTypeDefinition: false } && actorInterface.IsAssignableFrom(type))
            .FirstOrDefault(type => deviceDriver is null || type.GetCustomAttribute<DeviceDriverAttribute>()?.Name == deviceDriver);
    }
}
