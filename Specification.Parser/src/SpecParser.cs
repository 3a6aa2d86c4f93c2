/*
 * Builds a Superpower grammar that turns a token list into a tree of specification objects. A leaf
 * is a true or false literal, or a field path followed by a comparison suffix. That suffix is an
 * operator with a $variable or JSON value, an isnull or isnotnull token, or a bracketed legacy
 * form whose value is cut out of a String token by SpecTextParser. Terms are leaves or
 * parenthesised expressions, AND binds tighter than OR, and Parser requires the whole input to be
 * consumed. Static initializers run top to bottom, so each field may only use fields declared
 * above it, except through Parse.Ref.
 */
using Newtonsoft.Json;
using Renbevia.Modules.Specification;
using Specification.Parser.JSON;
using Superpower;
using Superpower.Model;
using Superpower.Parsers;

namespace Specification.Parser;

public class SpecParser
{
    public static readonly TokenListParser<SpecTokens, TrueSpecification> TrueParser =
        Token.EqualTo(SpecTokens.True).Value(TrueSpecification.INSTANCE);

    public static readonly TokenListParser<SpecTokens, FalseSpecification> FalseParser =
        Token.EqualTo(SpecTokens.False).Value(FalseSpecification.INSTANCE);

    /// <summary>
    /// Requires at least one Identifier token and joins the dot-separated names, so tokens a, Dot,
    /// b, Dot, c yield "a.b.c".
    /// </summary>
    public static readonly TokenListParser<SpecTokens, string> FieldParser =
        Token.EqualTo(SpecTokens.Identifier)
            .AtLeastOnceDelimitedBy(Token.EqualTo(SpecTokens.Dot))
            .Select(values => string.Join(".", values.Select(v => v.ToStringValue())));

    /// <summary>
    /// Apply runs SpecTextParser.ExtractVariableName on the Variable token's text, so "$abc1" gives
    /// ("abc1", null). Value stays null, so the comparison refers to a variable and not a literal.
    /// </summary>
    public static readonly TokenListParser<SpecTokens, (string variable, string value)> VariableParser =
        Token.EqualTo(SpecTokens.Variable)
            .Apply(SpecTextParser.ExtractVariableName)
            .Select(varName => (variable: varName, value: (string)null));

    /// <summary>
    /// Whatever JsonParser.JsonValue yields is turned back into JSON text by
    /// JsonConvert.SerializeObject, so Value always holds serialized JSON and Variable stays null.
    /// </summary>
    public static readonly TokenListParser<SpecTokens, (string variable, string value)> JsonValueParser =
        JsonParser.JsonValue
            .Select(v => (variable: (string)null, value: JsonConvert.SerializeObject(v)));

    /// <summary>
    /// Stores the text "null", the same text JsonConvert.SerializeObject produces for a null
    /// object, so "isnull" becomes an Equals comparison against a JSON null.
    /// </summary>
    public static readonly TokenListParser<SpecTokens, ComparisonSpecification> IsNullParser =
        Token.EqualTo(SpecTokens.Operator_ISNULL).Select(op => new ComparisonSpecification
        {
            ComparisonOperator = EComparisonOperators.Equals,
            Value = "null"
        });

    public static readonly TokenListParser<SpecTokens, ComparisonSpecification> IsNotNullParser =
        Token.EqualTo(SpecTokens.Operator_ISNOTNULL).Select(op => new ComparisonSpecification
        {
            ComparisonOperator = EComparisonOperators.NotEquals,
            Value = "null"
        });

    /// <summary>
    /// Each alternative tests a single token kind, so their order does not change which one
    /// matches. Both switches below have an arm for each of these 16 kinds. A kind added here
    /// without matching arms would reach the default arm and throw InvalidOperationException during
    /// parsing.
    /// </summary>
    public static TokenListParser<SpecTokens, Token<SpecTokens>> Operators =
        Token.EqualTo(SpecTokens.Operator_EQ)
            .Or(Token.EqualTo(SpecTokens.Operator_NEQ))
            .Or(Token.EqualTo(SpecTokens.Operator_IN))
            .Or(Token.EqualTo(SpecTokens.Operator_NIN))
            .Or(Token.EqualTo(SpecTokens.Operator_GEQ))
            .Or(Token.EqualTo(SpecTokens.Operator_GT))
            .Or(Token.EqualTo(SpecTokens.Operator_LEQ))
            .Or(Token.EqualTo(SpecTokens.Operator_LT))
            .Or(Token.EqualTo(SpecTokens.Operator_BAND))
            .Or(Token.EqualTo(SpecTokens.Operator_BOR))
            .Or(Token.EqualTo(SpecTokens.Operator_BXOR))
            .Or(Token.EqualTo(SpecTokens.Operator_BETWEEN))
            .Or(Token.EqualTo(SpecTokens.Operator_STRCON))
            .Or(Token.EqualTo(SpecTokens.Operator_STRSTART))
            .Or(Token.EqualTo(SpecTokens.Operator_STREND))
            .Or(Token.EqualTo(SpecTokens.Operator_STREQ));

    /// <summary>
    /// After the operator, the Variable token is tried first. If the next token is not a Variable,
    /// that branch fails without consuming input, so Or falls through to a JSON literal.
    /// </summary>
    public static readonly TokenListParser<SpecTokens, ComparisonSpecification> ComparisonParser =
        from op in Operators
        from var in VariableParser
            .Or(JsonValueParser)
        select new ComparisonSpecification
        {
            // Maps the operator token kind to the comparison enum. Any other kind throws instead
            // of producing a parse failure.
            ComparisonOperator = op.Kind switch
            {
                SpecTokens.Operator_EQ => EComparisonOperators.Equals,
                SpecTokens.Operator_NEQ => EComparisonOperators.NotEquals,
                SpecTokens.Operator_IN => EComparisonOperators.In,
                SpecTokens.Operator_NIN => EComparisonOperators.NotIn,
                SpecTokens.Operator_GT => EComparisonOperators.GreaterThan,
                SpecTokens.Operator_LT => EComparisonOperators.LessThan,
                SpecTokens.Operator_GEQ => EComparisonOperators.GreaterEqualsThan,
                SpecTokens.Operator_LEQ => EComparisonOperators.LessEqualsThan,
                SpecTokens.Operator_BAND => EComparisonOperators.BitwiseAND,
                SpecTokens.Operator_BOR => EComparisonOperators.BitwiseOR,
                SpecTokens.Operator_BXOR => EComparisonOperators.BitwiseXOR,
                SpecTokens.Operator_STRCON => EComparisonOperators.StringConstains,
                SpecTokens.Operator_STRSTART => EComparisonOperators.StringStartsWith,
                SpecTokens.Operator_STREND => EComparisonOperators.StringEndsWith,
                SpecTokens.Operator_STREQ => EComparisonOperators.StringEqual,
                SpecTokens.Operator_BETWEEN => EComparisonOperators.Between,
                _ => throw new InvalidOperationException("Only binary operators allowed as comparison")
            },
            Variable = var.variable,
            Value = var.value
        };

    /// <summary>
    /// IsNull and IsNotNull are tried before the binary comparisons. The result is rebuilt as a new
    /// ComparisonSpecification that copies only the operator, Variable and Value.
    /// </summary>
    public static readonly TokenListParser<SpecTokens, ComparisonSpecification> ComparisonOrIsNullParser =
        IsNullParser.Or(IsNotNullParser).Or(ComparisonParser).Select(specObj => new { spec = specObj }).Select(c =>
            new ComparisonSpecification { ComparisonOperator = c.spec.ComparisonOperator, Variable = c.spec.Variable, Value = c.spec.Value });

    /// <summary>
    /// Runs SpecTextParser.ExtractLegacyValue on a String token's text. For text "]:abc" the result
    /// is "abc".
    /// </summary>
    public static readonly TokenListParser<SpecTokens, string> LegacyValue =
        Token.EqualTo(SpecTokens.String).Apply(SpecTextParser.ExtractLegacyValue);

    /// <summary>
    /// Legacy suffix: a "[" token, an operator token, then a String token whose text starts with
    /// "]:" and carries the value. The operator mapping repeats ComparisonParser's switch, so the
    /// two switches must stay in step.
    /// </summary>
    public static readonly TokenListParser<SpecTokens, ComparisonSpecification> LegacyFilterParser =
        from openSquareBracket in Token.EqualTo(SpecTokens.LSquareBracket)
        from op in Operators
        from value in LegacyValue
        select ComparisonSpecification.WithObjectValue(
            null,
            op.Kind switch
            {
                SpecTokens.Operator_EQ => EComparisonOperators.Equals,
                SpecTokens.Operator_NEQ => EComparisonOperators.NotEquals,
                SpecTokens.Operator_IN => EComparisonOperators.In,
                SpecTokens.Operator_NIN => EComparisonOperators.NotIn,
                SpecTokens.Operator_GT => EComparisonOperators.GreaterThan,
                SpecTokens.Operator_LT => EComparisonOperators.LessThan,
                SpecTokens.Operator_GEQ => EComparisonOperators.GreaterEqualsThan,
                SpecTokens.Operator_LEQ => EComparisonOperators.LessEqualsThan,
                SpecTokens.Operator_BAND => EComparisonOperators.BitwiseAND,
                SpecTokens.Operator_BOR => EComparisonOperators.BitwiseOR,
                SpecTokens.Operator_BXOR => EComparisonOperators.BitwiseXOR,
                SpecTokens.Operator_STRCON => EComparisonOperators.StringConstains,
                SpecTokens.Operator_STRSTART => EComparisonOperators.StringStartsWith,
                SpecTokens.Operator_STREND => EComparisonOperators.StringEndsWith,
                SpecTokens.Operator_STREQ => EComparisonOperators.StringEqual,
                SpecTokens.Operator_BETWEEN => EComparisonOperators.Between,
                _ => throw new InvalidOperationException("Only binary operators allowed as comparison")
            },
            value);

    /// <summary>
    /// The field path is always read first, then a modern or legacy suffix. For example, the tokens
    /// for a.b, EQ and $x give FieldName "a.b", operator Equals, Variable "x" and Value null.
    /// </summary>
    public static readonly TokenListParser<SpecTokens, ComparisonSpecification> NewOrLegacySpecParser =
        from fld in FieldParser
        from spec in ComparisonOrIsNullParser.Or(LegacyFilterParser)
        select new ComparisonSpecification
        {
            ComparisonOperator = spec.ComparisonOperator,
            FieldName = fld,
            Variable = spec.Variable,
            Value = spec.Value
        };
    

    /// <summary>
    /// Cast widens each leaf parser to SpecificationBase so Or can combine them into one parser
    /// type.
    /// </summary>
    public static readonly TokenListParser<SpecTokens, SpecificationBase> LeafExpression =
        TrueParser
            .Cast<SpecTokens, TrueSpecification, SpecificationBase>()
            .Or(FalseParser.Cast<SpecTokens, FalseSpecification, SpecificationBase>())
            .Or(NewOrLegacySpecParser.Cast<SpecTokens, ComparisonSpecification, SpecificationBase>());

    /// <summary>
    /// Parse.Ref postpones reading OrExpressionParser until parsing starts. OrExpressionParser is
    /// declared later and is still null while this initializer runs.
    /// </summary>
    public static readonly TokenListParser<SpecTokens, SpecificationBase> Term =
        Parse.Ref(() => OrExpressionParser!)
            .Between(Token.EqualTo(SpecTokens.Paren_Open), Token.EqualTo(SpecTokens.Paren_Close))
            .Or(LeafExpression);

    /// <summary>
    /// Parse.Chain folds from the left, so a AND b AND c gives And(And(a, b), c). Because the
    /// operands are Terms, AND binds tighter than OR.
    /// </summary>
    public static readonly TokenListParser<SpecTokens, SpecificationBase> AndExpressionParser =
        Parse.Chain(Token.EqualTo(SpecTokens.BoolOperator_AND), Term,
            (_, left, right) => new BooleanSpecification
            {
                LeftSpecification = left, RightSpecification = right, SpecOperator = EBooleanOperators.And
            });

    /// <summary>
    /// OR chains whole AND expressions, so a OR b AND c gives Or(a, And(b, c)).
    /// </summary>
    public static readonly TokenListParser<SpecTokens, SpecificationBase> OrExpressionParser =
        Parse.Chain(Token.EqualTo(SpecTokens.BoolOperator_OR), AndExpressionParser,
            (_, left, right) => new BooleanSpecification
            {
                LeftSpecification = left, RightSpecification = right, SpecOperator = EBooleanOperators.Or
            });

    /// <summary>
    /// AtEnd turns leftover tokens into a parse error, where they would otherwise be ignored.
    /// </summary>
    public static readonly TokenListParser<SpecTokens, SpecificationBase> Parser =
        OrExpressionParser.AtEnd();
}
