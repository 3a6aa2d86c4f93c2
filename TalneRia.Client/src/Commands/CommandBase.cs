using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace TalneRia.Client.Commands;

/// <summary>
/// A command from the gateway server. Its JSON names the command class in "type", e.g.
/// {"type": "PrintCommand", "imageUrl": "...", "printer": "PDF"}; MessageId is the server's id of
/// the message that carried it.
/// </summary>
public abstract class CommandBase
{
    public int MessageId { get; set; }

    private static readonly JsonSerializer Serializer = JsonSerializer.Create(new JsonSerializerSettings
    {
        Converters = { new CommandJsonConverter() }
    });

    /// <summary>
    /// Parses a command message; the message id is given to the command and to any command nested
    /// in it.
    /// </summary>
    public static CommandBase Parse(int messageId, string message)
    {
        var command = JObject.Parse(message).ToObject<CommandBase>(Serializer)
                      ?? throw new JsonSerializationException("The message holds no command");
        command.MessageId = messageId;
        return command;
    }
}

/// <summary>
/// A command whose result is a device value converted to DataType (Integer, Float, String or
/// Boolean).
/// </summary>
public abstract class TypedCommandBase : CommandBase
{
    public JTokenType DataType { get; set; } = JTokenType.String;
}

/// <summary>
/// Reads a command declared as an abstract command type into the class that its "type" names.
/// </summary>
public class CommandJsonConverter : JsonConverter
{
    public override bool CanConvert(Type objectType) => objectType.IsAbstract && typeof(CommandBase).IsAssignableFrom(objectType);

    public override bool CanWrite => false;

    public override object? ReadJson(JsonReader reader, Type objectType, object? existingValue, JsonSerializer serializer)
    {
        if (JToken.Load(reader) is not JObject json)
        {
            return null;
        }

        var typeName = (string?)json.GetValue("type", StringComparison.OrdinalIgnoreCase);
        var type = typeof(CommandBase).Assembly.GetTypes()
            .FirstOrDefault(t => !t.IsAbstract && objectType.IsAssignableFrom(t) && t.Name.Equals(typeName, StringComparison.OrdinalIgnoreCase))
            ?? throw new JsonSerializationException($"Unknown command type '{typeName}'");
        return json.ToObject(type, serializer);
    }

    public override void WriteJson(JsonWriter writer, object? value, JsonSerializer serializer) => throw new NotSupportedException();
}
