using Newtonsoft.Json.Linq;

namespace TalneRia.Client.CommandActors.WinWeigh.ActorMessages.CommandMessages;

/// <summary>
/// Connects the driver to the WinWeigh terminal; it goes first (priority 0).
/// </summary>
public record InitializeDriverMessage;

/// <summary>
/// A terminal command answered at once. One without expiry (a subscription's read) waits behind
/// the others (priority 3, against 1). Not connected, it fails when ThrowIfNotConnected, waits
/// for the connection when it has no expiry, and is skipped otherwise.
/// </summary>
public record SyncCommand
{
    public SyncCommand(JObject command, DateTime? expiry, bool throwIfNotConnected = false, long sequence = 0)
    {
        Command = command;
        Expiry = expiry;
        ThrowIfNotConnected = throwIfNotConnected;
        Sequence = sequence;
    }

    public SyncCommand(JObject command, bool throwIfNotConnected) : this(command, null, throwIfNotConnected) { }

    public JObject Command { get; }
    public DateTime? Expiry { get; }
    public bool ThrowIfNotConnected { get; }
    public long Sequence { get; }

    public int Priority => Expiry is null ? 3 : 1;
}

/// <summary>
/// A terminal command that answers with an event id, whose result is then polled.
/// </summary>
public record AsyncCommand(JObject Command, DateTime Expiry, long Sequence)
{
    public int Priority => 1;
}

public record Poll(int EventId, DateTime Expiry, long Sequence)
{
    public int Priority => 2;
}
