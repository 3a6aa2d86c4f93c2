namespace TalneRia.Client.CommandActors.WinWeigh.ActorMessages.CommandHandlingMessages;

/// <summary>
/// The driver's replies to SyncCommand, AsyncCommand and Poll.
/// </summary>
public record CommandSubmitted(int EventId);

public record PollNoResultYet(long Sequence);

public record CommandCompleted(string Response);

public record CommandSubmissionFailed(string Error);

public record CommandSkipped(string Reason);

public record PollFailed(string Error);
