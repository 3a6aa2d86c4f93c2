/*
 * Message records carry their payload as a JSON string in Data; the whole record and the payload
 * are each serialized with Newtonsoft.Json.
 */
using Newtonsoft.Json;

namespace Renbevia.Shared.Services;

public abstract record ServiceBusMessageBase(string Data)
{
    public static TMessage Parse<TMessage>(string serialized) where TMessage : ServiceBusMessageBase =>
        JsonConvert.DeserializeObject<TMessage>(serialized);

    public string Serialize() => JsonConvert.SerializeObject(this);

    public T GetData<T>() => JsonConvert.DeserializeObject<T>(Data);
}
