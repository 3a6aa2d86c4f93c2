namespace TalneRia.Shared
{
#nullable enable

    public class RtcOffer
    {
        public string? Sdp { get; set; }
        public string? Type { get; set; }


        /// <summary>
        /// The output includes the full Sdp text.
        /// </summary>
        public override string ToString()
        {
            return $"{{Sdp: {Sdp}, Type: {Type}}}";
        }
    }
}
