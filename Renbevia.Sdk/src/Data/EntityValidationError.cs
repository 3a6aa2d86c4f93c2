/*
 * Pairs a field name with a validation message, and ToString renders them as "field: message".
 */
namespace Renbevia.Sdk.Data;

public class EntityValidationError
{
    public string FieldName { get; set; }
    public string Message { get; set; }

    public override string ToString() => $"{FieldName}: {Message}";
}
