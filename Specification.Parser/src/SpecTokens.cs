namespace Specification.Parser;

/// <summary>
/// The token kinds of specification text, read by <see cref="SpecTokenizer.Tokenizer"/>.
/// </summary>
public enum SpecTokens
{
    True,
    False,
    Null,
    Identifier,
    Dot,
    Variable,
    Comma,
    Colon,
    Paren_Open,
    Paren_Close,
    LSquareBracket,
    RSquareBracket,
    LCurlyBracket,
    RCurlyBracket,
    /// <summary>The legacy value: "]:" followed by the value up to the first '+'.</summary>
    String,
    /// <summary>A JSON string literal with its quotes.</summary>
    QuotedString,
    Number,
    Operator_EQ,
    Operator_NEQ,
    Operator_IN,
    Operator_NIN,
    Operator_GT,
    Operator_LT,
    Operator_GEQ,
    Operator_LEQ,
    Operator_BAND,
    Operator_BOR,
    Operator_BXOR,
    Operator_BETWEEN,
    Operator_STRCON,
    Operator_STRSTART,
    Operator_STREND,
    Operator_STREQ,
    Operator_ISNULL,
    Operator_ISNOTNULL,
    BoolOperator_AND,
    BoolOperator_OR,
}
