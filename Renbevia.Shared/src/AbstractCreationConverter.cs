using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace Renbevia.Shared;

public abstract class AbstractCreationConverter<T> : CustomCreationConverter<T> where T : class
{
    /// <summary>
    /// Kept per thread of execution, so one converter instance shared across threads does not mix
    /// up the types chosen by concurrent reads.
    /// </summary>
    protected System.Type? Type { get => _type.Value; set => _type.Value = value; }

    private readonly AsyncLocal<System.Type?> _type = new();

    protected void Register<TImplementation>(string[] fields) where TImplementation : T =>
        _typeConfigs.Add(new ConverterConfig(typeof(TImplementation), fields));
    
    /// <summary>
    /// Registration order decides ties: the first entry whose fields all exist wins, and an entry
    /// with no fields matches every object.
    /// </summary>
    protected virtual System.Type? GetType(Newtonsoft.Json.Linq.JObject jObject) =>
        _typeConfigs.FirstOrDefault(x => 
            x.Fields.All(f => FieldExists(f,jObject)))?.Type;

    protected static bool FieldExists(string fieldName, Newtonsoft.Json.Linq.JObject jObject)
    {
        return jObject.TryGetValue(fieldName, StringComparison.InvariantCultureIgnoreCase, out _);
    }

    public override object ReadJson(JsonReader reader, System.Type objectType, object? existingValue, JsonSerializer serializer)
    {
        // The whole object is buffered so its fields can be inspected before choosing a type, then
        // replayed through a fresh reader because the original one has already been consumed. A
        // JSON null yields null.
        if (reader.TokenType == JsonToken.Null)
            return null;
        var jObject = Newtonsoft.Json.Linq.JObject.Load(reader);
        // Create receives only objectType, so the chosen type is handed over through this
        // property.
        Type = GetType(jObject);
        return base.ReadJson(jObject.CreateReader(), objectType, existingValue, serializer);
    }

    public override T Create(System.Type objectType)
    {
        if (Type is not null)
        {
            // Requires a parameterless constructor; the subsequent fields are populated by the
            // base reader.
            return Activator.CreateInstance(Type) as T ?? throw new InvalidOperationException(
                $"Failed to create an instance of type {Type.Name} using its parameterless constructor while deserializing abstract type {objectType.Name}.");
        }

        throw new InvalidOperationException("Concrete implementation registration not found for abstract type "
            + objectType.Name + ".");
    }


    #region Inner classes
    private record ConverterConfig(System.Type Type, string[] Fields);

    private readonly List<ConverterConfig> _typeConfigs = new();
    #endregion
}
