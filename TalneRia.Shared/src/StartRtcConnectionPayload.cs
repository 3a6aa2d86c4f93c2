namespace TalneRia.Shared
{
#nullable enable
    public class StartRtcConnectionPayload
    {
        public string? UserId { get; set; }
        public RtcOffer? Offer { get; set; }

        /// <summary>
        /// The doubled braces print literal braces. Null members print as empty text.
        /// </summary>
        public override string ToString()
        {
            return $"{{UserId: {UserId}, Offer: {Offer}}}";
        }
    }
}
