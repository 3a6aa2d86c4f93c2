#nullable enable

namespace TalneRia.Shared
{
    /// <summary>
    /// Every member is required when the object is initialized.
    /// </summary>
    public class LiveAttributeCallbackInfo
    {
        public required string UserId { get; init; }
        public required int MessageId { get; init; }
        public required string AttributeName { get; init; }
    }
}
