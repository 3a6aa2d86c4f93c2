/*
 * Newtonsoft.Json converter mapping Option<T> to and from plain JSON: a JSON null reads as None
 * and any other token is deserialized as T and wrapped in Some. On writing, Some emits its inner
 * value and None emits null, so the Option wrapper never appears in the JSON.
 */
using LanguageExt;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace Renbevia.Shared;

public class OptionCreationConverter<T> : CustomCreationConverter<Option<T>>
{
    public override object ReadJson(
        JsonReader reader,
        Type objectType,
        object? existingValue,
        JsonSerializer serializer)
    {
        var jToken = JToken.Load(reader);
        if (jToken.Type == JTokenType.Null)
        {
            return Option<T>.None;
        }
        
        // Deserializing through a fresh reader lets the serializer apply its own settings and
        // converters to T.
        return Option<T>.Some(serializer.Deserialize<T>(jToken.CreateReader())!);
    }

    // CustomCreationConverter only reads by default; this one writes its Option<T> too.
    public override bool CanWrite => true;

    public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
    {
        // Any other type, including an Option of a different T, throws.
        var option = value switch
        {
            Option<T> typedValue => typedValue,
            _ => throw new InvalidOperationException("Expected an Option<T> object.")
        };

        option.Match(
            v => serializer.Serialize(writer, v),
            writer.WriteNull);
    }

    /// <summary>
    /// Returns None as the default instance.
    /// </summary>
    public override Option<T> Create(Type objectType) => Option<T>.None;
}
