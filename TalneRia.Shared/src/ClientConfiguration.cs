#nullable enable

namespace TalneRia.Shared
{
    /// <summary>
    /// UserInfo is nullable, so a configuration can be sent with no gateway user attached.
    /// </summary>
    public record ClientConfiguration(
        string ApplicationInsightsConnectionString,
#nullable enable
        ClientConfiguration.GatewayUserInfo? UserInfo)
    {
        public record GatewayUserInfo(string UserId);
    }
}
