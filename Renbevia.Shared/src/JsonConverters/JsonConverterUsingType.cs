/*
 * Deserializes any value declared as T by creating a TEncode through its parameterless constructor
 * and then filling it.
 */
using Newtonsoft.Json.Converters;

namespace Renbevia.Shared.JsonConverters;

public class JsonConverterUsingType<T, TEncode> : CustomCreationConverter<T> where TEncode : T
{
    public override T Create(Type objectType)
    {
        return Activator.CreateInstance<TEncode>();
    }
}
