using TalneRia.Client.Commands;

namespace TalneRia.Client.CommandActors.CommonActors;

/// <summary>
/// The result of a command that succeeded with nothing to report.
/// </summary>
public record EmptyResultCommandResponse : ResultCommandResponseBase;
