/*
 * Maps an authentication response onto properties whose JSON names are fixed by Newtonsoft
 * JsonProperty attributes, so the camelCase wire names deserialize regardless of serializer naming
 * settings.
 */
using Newtonsoft.Json;

namespace Renbevia.Sdk.Auth;

public class RenbeviaAuthenticateResult
{
    /// <summary>
    /// The attribute names must match the response JSON exactly; a mismatched name leaves the
    /// property at its default (null, 0 or false) instead of failing.
    /// </summary>
    [JsonProperty("userId")]
    public string UserId { get; set; }
    [JsonProperty("applicationId")]
    public int ApplicationId { get; set; }
    [JsonProperty("applicationRoleId")]
    public int ApplicationRoleId { get; set; }
    [JsonProperty("role")]
    public string Role { get; set; }
    [JsonProperty("displayName")]
    public string DisplayName { get; set; }
    [JsonProperty("primaryLocale")]
    public string PrimaryLocale { get; set; }
    [JsonProperty("success")]
    public bool Success { get; set; }
    [JsonProperty("token")]
    public string Token { get; set; }
    [JsonProperty("error")]
    public string Error { get; set; }

    /// <summary>
    /// The failure text still includes UserId, which may be null when authentication failed.
    /// </summary>
    public override string ToString() =>
        Success ? $"Auth Result user {UserId}, role {ApplicationRoleId}" : $"Failed auth result {UserId}, error: {Error}";
}
