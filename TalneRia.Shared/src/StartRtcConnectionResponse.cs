namespace TalneRia.Shared
{
#nullable enable

    /// <summary>
    /// ConnectionId defaults to empty. Answer may be null, for example when no answer was produced.
    /// </summary>
    public class StartRtcConnectionResponse
    {
        // ReSharper disable once MemberCanBePrivate.Global
        public string ConnectionId { get; set; } = "";
        public RtcAnswer? Answer { get; set; }

        public override string ToString()
        {
            return $"{{ConnectionId: {ConnectionId}, " +
                   $"Answer: {Answer}}}";
        }
    }
}
