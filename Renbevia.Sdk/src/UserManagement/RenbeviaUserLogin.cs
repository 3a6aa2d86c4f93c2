/*
 * One login record of a user, mapped to camelCase JSON names; ToString puts its type, email
 * address and status on one line.
 */
using Newtonsoft.Json;

namespace Renbevia.Sdk.UserManagement;

public class RenbeviaUserLogin
{
    [JsonProperty("type")] public string Type { get; set; }

    [JsonProperty("emailAddress")] public string EmailAddress { get; set; }

    [JsonProperty("loginStatus")] public string LoginStatus { get; set; }

    public override string ToString()
    {
        return $"{Type} login, email: {EmailAddress}, status: {LoginStatus}";
    }
}
