using System.Globalization;
using LanguageExt;
using Newtonsoft.Json.Linq;

namespace TalneRia.Client.CommandActors.WinWeigh.Driver;

public static class WinWeighActorUtil
{
    /// <summary>
    /// The CHARS parameter tells a display item how many characters to fit across it; a shorter
    /// text gets larger glyphs. Each font has its own range: small 10 to 40, big 5 to 20.
    /// </summary>
    public static int GetCharsParameterValueSmall(string text) => Math.Clamp(text.Length, 10, 40);

    public static int GetCharsParameterValueBig(string text) => Math.Clamp(text.Length, 5, 20);
}

public static class ResponseUtil
{
    public const string Unknown = "UNKNOWN";

    /// <summary>
    /// The terminal's text as a JValue of the data type (Integer, Float, Boolean or String), or why
    /// it is not one. UNKNOWN, the terminal's answer for an item it does not have, never converts.
    /// </summary>
    public static Either<string, JValue> ConvertResult(JTokenType dataType, string response)
    {
        var text = response.Trim();
        JValue? value = text == Unknown ? null : dataType switch
        {
            JTokenType.Integer when long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var number) => new JValue(number),
            JTokenType.Float when double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var number) => new JValue(number),
            JTokenType.Boolean when text is "1" or "0" => new JValue(text == "1"),
            JTokenType.Boolean when bool.TryParse(text, out var flag) => new JValue(flag),
            JTokenType.String => new JValue(text),
            _ => null
        };
        return value is null
            ? Either<string, JValue>.Left($"Could not convert {text} to {dataType}")
            : Either<string, JValue>.Right(value);
    }
}
