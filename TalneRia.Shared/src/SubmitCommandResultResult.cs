#nullable enable

namespace TalneRia.Shared
{
    /// <summary>
    /// Reports the outcome for one message id together with the client version that sent it.
    /// </summary>
    public record SubmitCommandResultResult(
        int MessageId,
        SubmitCommandResultStatus Status,
        string ClientVersion);
}
