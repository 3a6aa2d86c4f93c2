/*
 * A user as deserialized from the user-access endpoint: id, names, status, logins and Profiles.
 * Profiles is a string-keyed map whose values stay raw JSON objects. ToString shows only Id and
 * Status.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Renbevia.Sdk.UserManagement;

public class RenbeviaUserResponse
{
    [JsonProperty("id")] public string Id { get; set; }

    [JsonProperty("firstName")] public string FirstName { get; set; }

    [JsonProperty("lastName")] public string LastName { get; set; }

    [JsonProperty("profiles")] public Dictionary<string, JObject> Profiles { get; set; }

    [JsonProperty("status")] public string Status { get; set; }
    [JsonProperty("logins")] public List<RenbeviaUserLogin> Logins { get; set; }

    public override string ToString()
    {
        return $"Id: {Id}, Status: {Status}";
    }
}
