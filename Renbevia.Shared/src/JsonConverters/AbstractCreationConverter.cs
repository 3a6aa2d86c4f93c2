/*
 * Deserializes JSON into one of several concrete implementations of T, choosing by which fields
 * the JSON object carries. Subclasses call Register once per implementation with the field names
 * that mark it. ReadJson loads the object, picks the first registration whose fields are all
 * present (names matched case-insensitively), and throws if none matches. It then passes the
 * chosen type to the base converter, which calls Create to build the instance through its
 * parameterless constructor and then fills it.
 */
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;

namespace Renbevia.Shared.JsonConverters;

public abstract class AbstractCreationConverter<T>
    : CustomCreationConverter<T>
    where T : class
{
    private readonly List<ConverterConfig> _typeConfigs = new();

    protected void Register<TImplementation>(string[] fields) where TImplementation : T
    {
        _typeConfigs.Add(new ConverterConfig(typeof(TImplementation), fields));
    }

    protected virtual Type GetType(JObject jObject)
    {
        // Registrations are tried in insertion order and the first match wins, e.g. A with ["x"]
        // added before B with ["x","y"] turns {"x":1,"y":2} into A; a registration with an empty
        // field array matches every object.
        return _typeConfigs.FirstOrDefault(x => x.Fields.All(f => FieldExists(f, jObject)))?.Type;
    }

    public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
    {
        // A JSON null yields null.
        if (reader.TokenType == JsonToken.Null)
            return null;
        var jObject = JObject.Load(reader);

        var type = GetType(jObject);
        if (type == null)
            throw new InvalidOperationException($"Concrete implementation registration not found for abstract type {objectType.Name}.");

        // JObject.Load has consumed the original reader, so a fresh reader over the loaded object
        // is passed on, with the resolved type in place of objectType.
        return base.ReadJson(jObject.CreateReader(), type, existingValue, serializer);
    }

    public override T Create(Type objectType)
    {
        if (Activator.CreateInstance(objectType) is not T instance)
            throw new InvalidOperationException($"Failed to create an instance of type {objectType.Name} using its parameterless constructor.");

        return instance;
    }

    protected static bool FieldExists(string fieldName, JObject jObject)
    {
        return jObject.TryGetValue(fieldName, StringComparison.InvariantCultureIgnoreCase, out _);
    }

    private record ConverterConfig(Type Type, string[] Fields);
}
