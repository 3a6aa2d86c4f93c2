/*
 * A field name paired with a message. ToString renders it as indented JSON through
 * Newtonsoft.Json.
 */
using Newtonsoft.Json;

namespace Renbevia.Shared.Validation;

public sealed record FieldError {
  public string FieldName { get; set; }

  public string Message { get; set; }

  public FieldError(string fieldName, string message) {
    FieldName = fieldName;
    Message = message;
  }

  public override string? ToString() => JsonConvert.SerializeObject(this, Formatting.Indented);
}
