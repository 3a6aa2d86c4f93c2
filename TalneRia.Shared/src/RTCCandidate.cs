namespace TalneRia.Shared
{
#nullable enable

    /// <summary>
    /// The strings default to empty, never null. SdpMLineIndex is a ushort, so it ranges from 0 to
    /// 65535.
    /// </summary>
    public class RtcCandidate
    {
        public string Candidate { get; set; } = "";
        public string SdpMid { get; set; } = "";
        public ushort SdpMLineIndex { get; set; }

        public override string ToString()
        {
            return $"Candidate: {Candidate}, SdpMid: {SdpMid}, SdpMLineIndex: {SdpMLineIndex}";
        }
    }
}
