/*
 * Maps each member of an enum to a JSON string, using the PropertyName of a JsonProperty attribute
 * on the member when one is set and the member name otherwise. The constructor builds two lookups
 * once: name to value and value to name. WriteJson and ReadJson use them for serialization, and
 * the indexers, Count and Contains offer the same lookups to other code.
 */
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Renbevia.Shared.JsonConverters;

public class EnumJsonConverter<TEnum> : JsonConverter<TEnum>
    where TEnum : struct, Enum
{
    private readonly Dictionary<string, TEnum?> _toEnum;
    private readonly Dictionary<TEnum, string> _toString;

    public EnumJsonConverter()
    {
        // If two members end up with the same JSON name, the ToDictionary calls below throw, so
        // names must be unique.
        var enums = Enum.GetValues<TEnum>()
            .Select(static value => value.ToString())
            .Select(static name => typeof(TEnum).GetMember(name).First())
            .Select(static member => (Member: member, Name: member.GetCustomAttribute<JsonPropertyAttribute>(false)?.PropertyName ?? member.Name))
            .Select(static tuple => (Value: Enum.Parse<TEnum>(tuple.Member.Name), tuple.Name))
            .ToList();

        // Values are stored as nullable, so GetValueOrDefault yields null for an unknown name
        // rather than the enum's zero value.
        _toEnum = enums.ToDictionary(t => t.Name, t => (TEnum?) t.Value);
        _toString = enums.ToDictionary(t => t.Value, t => t.Name);
    }

    public int Count => _toEnum.Count;

    public bool Contains(string key) => _toEnum.ContainsKey(key);

    public TEnum? this[string value] => _toEnum.GetValueOrDefault(value);

    public string this[TEnum value] => _toString[value];

    public override void WriteJson(JsonWriter writer, TEnum value, JsonSerializer serializer)
    {
        serializer.Serialize(writer, _toString[value]);
    }

    public override TEnum ReadJson(JsonReader reader, Type objectType, TEnum existingValue, bool hasExistingValue, JsonSerializer serializer)
    {
        var token = JToken.Load(reader);
        var stringValue = token.Value<string>();

        // A JSON null gives a null string here; a number is converted to its text, e.g. 2 becomes
        // "2", which then fails the lookup unless some name is "2".
        if (stringValue == null)
            throw new JsonSerializationException("Expected a string");

        // The lookup is exact and case-sensitive, so "Active" does not match a name "active".
        var value = _toEnum.GetValueOrDefault(stringValue);
        if (value == null)
            throw new JsonSerializationException("Must be one of [" + string.Join(", ", _toEnum.Keys) + "]");

        return value.Value;
    }
}
