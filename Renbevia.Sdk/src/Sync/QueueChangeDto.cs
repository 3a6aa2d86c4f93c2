/*
 * One change read from the sync queue: an action, an entity type and its fields as JSON. OldFields
 * is left out when serialized if it is null.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Renbevia.Sdk.Sync;

public class QueueChangeDto
{
    public string Action { get; set; }
    public string EntityType { get; set; }
    public JObject Fields { get; set; }

    [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
    public JObject OldFields { get; set; }

    public override string ToString()
    {
        return $"Action: {Action}, EntityType: {EntityType}";
    }
}
