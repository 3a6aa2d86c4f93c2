using Newtonsoft.Json.Linq;
using Superpower;
using Superpower.Parsers;

namespace Specification.Parser.JSON;

/// <summary>
/// Reads one JSON value from specification tokens into a JToken, which JsonConvert writes back as
/// the same JSON.
/// </summary>
public static class JsonParser
{
    /// <summary>
    /// Quoted strings and numbers go through JToken.Parse, so escapes and exponents follow JSON
    /// rules: "\"a\\nb\"" gives a two-line string and 1e3 gives a float. true, false and null map
    /// to fixed values.
    /// </summary>
    private static readonly TokenListParser<SpecTokens, JToken> Scalar =
        Token.EqualTo(SpecTokens.QuotedString).Or(Token.EqualTo(SpecTokens.Number))
            .Select(token => JToken.Parse(token.ToStringValue()))
            .Or(Token.EqualTo(SpecTokens.True).Value((JToken)new JValue(true)))
            .Or(Token.EqualTo(SpecTokens.False).Value((JToken)new JValue(false)))
            .Or(Token.EqualTo(SpecTokens.Null).Value((JToken)JValue.CreateNull()));

    /// <summary>
    /// Parse.Ref defers the lookup of JsonValue. Static fields initialize in text order, so
    /// JsonValue is still null when this line runs. The closing bracket ends the list, so "[]"
    /// gives an empty array.
    /// </summary>
    private static readonly TokenListParser<SpecTokens, JToken> Array =
        from open in Token.EqualTo(SpecTokens.LSquareBracket)
        from items in Parse.Ref(() => JsonValue!)
            .ManyDelimitedBy(Token.EqualTo(SpecTokens.Comma), Token.EqualTo(SpecTokens.RSquareBracket))
        select (JToken)new JArray(items);

    /// <summary>
    /// The name token still has its quotes; JToken.Parse strips them and resolves escapes.
    /// </summary>
    private static readonly TokenListParser<SpecTokens, JProperty> Property =
        from name in Token.EqualTo(SpecTokens.QuotedString)
        from colon in Token.EqualTo(SpecTokens.Colon)
        from value in Parse.Ref(() => JsonValue!)
        select new JProperty(JToken.Parse(name.ToStringValue()).Value<string>()!, value);

    private static readonly TokenListParser<SpecTokens, JToken> Object =
        from open in Token.EqualTo(SpecTokens.LCurlyBracket)
        from properties in Property.ManyDelimitedBy(Token.EqualTo(SpecTokens.Comma), Token.EqualTo(SpecTokens.RCurlyBracket))
        select (JToken)new JObject(properties);

    public static readonly TokenListParser<SpecTokens, JToken> JsonValue = Scalar.Or(Array).Or(Object);
}
