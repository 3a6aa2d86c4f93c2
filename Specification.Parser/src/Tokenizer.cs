using Specification.Parser;
using Superpower;
using Superpower.Model;
using Superpower.Parsers;
using Superpower.Tokenizers;

namespace Specification.SpecTokenizer;

/// <summary>
/// Splits specification text into <see cref="SpecTokens"/>. Words are matched whole, so a field
/// such as "ORDER" stays an identifier.
/// </summary>
public static class Tokenizer
{
    /// <summary>
    /// Built once and shared by every call.
    /// </summary>
    private static readonly Tokenizer<SpecTokens> Instance = Build();

    /// <summary>
    /// Returns a Result instead of throwing, so callers check HasValue and read the error position
    /// from it.
    /// </summary>
    public static Result<TokenList<SpecTokens>> TryTokenize(string text) => Instance.TryTokenize(text);

    private static Tokenizer<SpecTokens> Build()
    {
        // Superpower tries recognizers in the order they are added, so "&&" and "||" must come
        // before '&' and '|'. Otherwise "&&" would tokenize as two BAND operators.
        var builder = new TokenizerBuilder<SpecTokens>()
            .Ignore(Span.WhiteSpace)
            .Match(Span.EqualTo("&&"), SpecTokens.BoolOperator_AND)
            .Match(Span.EqualTo("||"), SpecTokens.BoolOperator_OR)
            .Match(Character.EqualTo('&'), SpecTokens.Operator_BAND)
            .Match(Character.EqualTo('|'), SpecTokens.Operator_BOR)
            .Match(Character.EqualTo('^'), SpecTokens.Operator_BXOR)
            .Match(Character.EqualTo('('), SpecTokens.Paren_Open)
            .Match(Character.EqualTo(')'), SpecTokens.Paren_Close)
            .Match(Span.Regex(@"\]:[^+]*"), SpecTokens.String)
            .Match(Character.EqualTo('['), SpecTokens.LSquareBracket)
            .Match(Character.EqualTo(']'), SpecTokens.RSquareBracket)
            .Match(Character.EqualTo('{'), SpecTokens.LCurlyBracket)
            .Match(Character.EqualTo('}'), SpecTokens.RCurlyBracket)
            .Match(Character.EqualTo(','), SpecTokens.Comma)
            .Match(Character.EqualTo(':'), SpecTokens.Colon)
            .Match(Span.Regex(@"""(\\.|[^""\\])*"""), SpecTokens.QuotedString)
            .Match(Span.Regex(@"-?[0-9]+(\.[0-9]+)?([eE][+-]?[0-9]+)?"), SpecTokens.Number, requireDelimiters: true)
            .Match(Character.EqualTo('.'), SpecTokens.Dot)
            .Match(Span.Regex(@"\$[A-Za-z0-9]+"), SpecTokens.Variable, requireDelimiters: true);

        // Words: each is tried before the identifiers and needs a delimiter after it.
        foreach (var (word, kind) in new (string, SpecTokens)[]
                 {
                     ("true", SpecTokens.True), ("false", SpecTokens.False), ("null", SpecTokens.Null),
                     ("AND", SpecTokens.BoolOperator_AND), ("OR", SpecTokens.BoolOperator_OR),
                     ("EQ", SpecTokens.Operator_EQ), ("NEQ", SpecTokens.Operator_NEQ),
                     ("IN", SpecTokens.Operator_IN), ("NIN", SpecTokens.Operator_NIN),
                     ("GT", SpecTokens.Operator_GT), ("LT", SpecTokens.Operator_LT),
                     ("GEQ", SpecTokens.Operator_GEQ), ("LEQ", SpecTokens.Operator_LEQ),
                     ("BAND", SpecTokens.Operator_BAND), ("BOR", SpecTokens.Operator_BOR),
                     ("BXOR", SpecTokens.Operator_BXOR), ("BETWEEN", SpecTokens.Operator_BETWEEN),
                     ("STRCON", SpecTokens.Operator_STRCON), ("STRSTART", SpecTokens.Operator_STRSTART),
                     ("STREND", SpecTokens.Operator_STREND), ("STREQ", SpecTokens.Operator_STREQ),
                     ("ISNULL", SpecTokens.Operator_ISNULL), ("ISNOTNULL", SpecTokens.Operator_ISNOTNULL),
                 })
        {
            // With requireDelimiters, "IN" does not match the start of "INT", and "OR" does not
            // match the start of "ORDER". Words are case-sensitive, so "and" is an identifier
            // while "AND" and "&&" give the same token.
            builder.Match(Span.EqualTo(word), kind, requireDelimiters: true);
        }

        // Added last so every word above wins over the identifier rule.
        return builder
            .Match(Span.Regex("[A-Za-z_][A-Za-z0-9_]*"), SpecTokens.Identifier, requireDelimiters: true)
            .Build();
    }
}
