/*
 * A validation error that holds a code, a key and an array of messages. The Create overloads copy
 * a sequence into an array or wrap one message, and ToString emits compact JSON.
 */
using Newtonsoft.Json;

namespace Renbevia.Shared.Validation;

public sealed record ValidationError(string Code, string Key, string[] Messages) {
  public static ValidationError Create(string code, string key, IEnumerable<string> messages)
    => new ValidationError(code, key, messages.ToArray());

  public static ValidationError Create(string code, string key, string message)
    => new ValidationError(code, key, [message]);

  public override string? ToString() => JsonConvert.SerializeObject(this);
}
