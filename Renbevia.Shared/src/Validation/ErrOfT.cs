/*
 * An error identified by a value of enum type T, where Domain is the enum type's name and Code is
 * the value's name. Append adds the flattened form of another error to InnerErrors. Flatten turns
 * the tree into a flat sequence. ToJson writes that flat list under a camel-cased "errors" key,
 * with enums as strings. Is checks only this error, while Has also searches the inner errors
 * recursively.
 */
using LanguageExt;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Serialization;

namespace Renbevia.Shared.Validation;

public sealed record Err<T>(T ErrorCode) : Err
  where T : Enum {

  public override string Code => ErrorCode.ToString();

  public override string Domain => typeof(T).Name;

  public override Err<T> Append(Err error)
    => this with { InnerErrors = InnerErrors + error.Flatten() };

  public override bool Is<T1>()
    => typeof(T1) == typeof(T);

  /// <summary>
  /// Matches only when T1 is exactly T. The values are then compared with Equals, so a different
  /// enum type with the same underlying number gives false.
  /// </summary>
  public override bool Is<T1>(T1 code) {
    if(typeof(T1) == typeof(T)) {
      return ErrorCode.Equals(code);
    }
    return false;
  }

  public override bool Has<T1>()
    => Is<T1>() || InnerErrors.Exists(error => error.Has<T1>());

  public override bool Has<T1>(T1 code)
    => Is<T1>(code) || InnerErrors.Exists(error => error.Has<T1>(code));

  public override string ToString() {
    return "{{head}}\n{{tail}}"
      .Replace("{{head}}", base.ToString())
      .Replace("{{tail}}", string.Join("\n", InnerErrors
        .Map(x => "    " + x.ToString()))).Trim();
  }

  public override string ToJson(bool pretty = false) {
    var settings = new JsonSerializerSettings {
      ContractResolver = new DefaultContractResolver {
        NamingStrategy = new CamelCaseNamingStrategy { ProcessDictionaryKeys = true }
      },
      Converters = [
        new StringEnumConverter(),
      ],
      Formatting = pretty ? Newtonsoft.Json.Formatting.Indented : Newtonsoft.Json.Formatting.None
    };
    return Newtonsoft.Json.JsonConvert.SerializeObject(new { Errors = Flatten() }, settings);
  }

  public override Seq<Err> Flatten() {
    if(!InnerErrors.IsEmpty) {
      // InnerErrors is cleared on the head copy so that nested errors, which are listed right
      // after it, are not repeated.
      return new Err[] { this with { InnerErrors = default } }.ToSeq()
        + InnerErrors.Bind(error => error.Flatten());
    } else {
      return new Err[] { this }.ToSeq();
    }
  }
}
