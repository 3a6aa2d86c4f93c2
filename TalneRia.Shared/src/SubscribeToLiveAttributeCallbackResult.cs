#nullable enable

using System;

namespace TalneRia.Shared
{
    public class SubscribeToLiveAttributeCallbackResult
    {
        public required Guid SubscriptionId { get; init; }
        public required LiveAttributeCallbackInfo[]
            CurrentCallbacks
        { get; init; }
    }
}
