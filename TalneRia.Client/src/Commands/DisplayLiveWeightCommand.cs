namespace TalneRia.Client.Commands;

/// <summary>
/// Shows in the htmx frame FrameName the values that SubscribeCommand streams.
/// </summary>
public class DisplayLiveWeightCommand : CommandBase
{
    public string FrameName { get; set; } = "";
    public TypedCommandBase SubscribeCommand { get; set; } = null!;
}
