/*
 * Data contract carrying an application id, serialized under the member name application-id.
 */
using System.Runtime.Serialization;

namespace Renbevia.Shared;

[DataContract]
public class PluginBundleAccessPayload
{
    /// <summary>
    /// Application id
    /// </summary>
    [DataMember(Name = "application-id")]
    public int ApplicationId { get; set; }
}
