/*
 * Turns a token list into a tree of specification objects: dotted field paths compared against a
 * variable, a JSON literal or a function call, with TRUE and FALSE literals, AND and OR, and
 * parentheses. Superpower combinators build the grammar bottom-up, from single-token parsers to
 * comparisons, leaves, terms and chained boolean expressions, ending in Parser. SpecTextParser
 * re-reads the text of individual tokens to pull out variable names and legacy values. All parsers
 * are static fields, so their declaration order is their initialization order.
 */
using System;
using System.Linq;
using Specification.Parser.JSON;
using Newtonsoft.Json;
using Renbevia.Modules.Specification;
using Superpower;
using Superpower.Model;
using Superpower.Parsers;

namespace Specification.Parser
{
    /// <summary>
    /// Holds the grammar as static parser fields; callers normally start from Parser, the others
    /// being reusable fragments.
    /// </summary>
    public class SpecParser
    {
        /// <summary>
        /// Every match yields the same INSTANCE object rather than a new specification.
        /// </summary>
        public static readonly TokenListParser<SpecTokens, TrueSpecification> TrueParser = Token.EqualTo(SpecTokens.True).Value(TrueSpecification.INSTANCE);
        public static readonly TokenListParser<SpecTokens, FalseSpecification> FalseParser = Token.EqualTo(SpecTokens.False).Value(FalseSpecification.INSTANCE);

        /// <summary>
        /// Joins dot-separated identifier tokens into one path, e.g. Identifier a, Dot, Identifier
        /// b becomes "a.b"; a trailing Dot with no identifier after it is not part of the path.
        /// </summary>
        public static readonly TokenListParser<SpecTokens, string> FieldParser =
            Token.EqualTo(SpecTokens.Identifier)
                .AtLeastOnceDelimitedBy(Token.EqualTo(SpecTokens.Dot))
                .Select(values => string.Join(".", values.Select(v => v.ToStringValue())));

        /// <summary>
        /// Each operand parser returns the same four-field tuple with only its own slot filled and
        /// the rest null, so ComparisonParser can copy all four without knowing which alternative
        /// matched. Here the Variable token text is reparsed, so "$abc1" gives variable "abc1".
        /// </summary>
        public static readonly TokenListParser<SpecTokens, (string variable, string value, string functionName, string functionArguments)> VariableParser =
            Token.EqualTo(SpecTokens.Variable).Apply(SpecTextParser.ExtractVariableName).Select(varName => (variable: varName, value: default(string), functionName: default(string), functionArguments: default(string)));

        /// <summary>
        /// The parsed JSON value is stored re-serialized as a JSON string, not as an object.
        /// </summary>
        public static readonly TokenListParser<SpecTokens, (string variable, string value, string functionName, string functionArguments)> JsonValueParser =
            JsonParser.JsonValue.Select(v => (variable: default(string), JsonConvert.SerializeObject(v), functionName: default(string), functionArguments: default(string)));

        /// <summary>
        /// Identifier, opening paren, then comma-separated JSON values up to the closing paren; the
        /// argument array is serialized, so "fn()" yields functionArguments "[]". Try rewinds when
        /// this fails after consuming the identifier, letting the next alternative start from the
        /// same token.
        /// </summary>
        public static readonly TokenListParser<SpecTokens, (string variable, string value, string functionName, string functionArguments)> FunctionCallParser = Token.EqualTo(SpecTokens.Identifier).SelectMany(name => Token.EqualTo(SpecTokens.Paren_Open), (name, open) => (name, open))
            .SelectMany(a => JsonParser.JsonValue.ManyDelimitedBy(Token.EqualTo(SpecTokens.Comma), Token.EqualTo(SpecTokens.Paren_Close)), (a, args) => (variable: default(string), value: default(string), functionName: a.name.ToStringValue(), functionArguments: JsonConvert.SerializeObject(args)))
            .Try();

        /// <summary>
        /// ISNULL and ISNOTNULL take no operand; they become EQ and NEQ against the string "null".
        /// </summary>
        public static readonly TokenListParser<SpecTokens, ComparisonSpecification> IsNullParser = Token.EqualTo(SpecTokens.Operator_ISNULL).Select(op => new ComparisonSpecification{ ComparisonOperator = EComparisonOperators.EQ, Value = "null" });
        public static readonly TokenListParser<SpecTokens, ComparisonSpecification> IsNotNullParser = Token.EqualTo(SpecTokens.Operator_ISNOTNULL).Select(op => new ComparisonSpecification { ComparisonOperator = EComparisonOperators.NEQ, Value = "null" });

        /// <summary>
        /// Accepts any of sixteen operator token kinds and returns the token itself, so both
        /// switches below must map each kind it admits.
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
                .Or(Token.EqualTo(SpecTokens.Operator_STREQ))
            ;

        /// <summary>
        /// Operator followed by a variable, a function call or a JSON value, tried in that order.
        /// The discard arm is reached only if Operators admits a kind missing from this switch, and
        /// then throws InvalidOperationException during parsing.
        /// </summary>
        public static readonly TokenListParser<SpecTokens, ComparisonSpecification> ComparisonParser =
            Operators.SelectMany(
                op =>
                    VariableParser
                        .Or(FunctionCallParser)
                        .Or(JsonValueParser),
                (op, var) => new ComparisonSpecification {
                    ComparisonOperator = op switch
                    {
                        Token<SpecTokens> v when v.Kind == SpecTokens.Operator_EQ => EComparisonOperators.EQ,
                        Token<SpecTokens> v when v.Kind == SpecTokens.Operator_NEQ => EComparisonOperators.NEQ,
                        Token<SpecTokens> v when v.Kind == SpecTokens.Operator_IN => EComparisonOperators.IN,
                        Token<SpecTokens> v when v.Kind == SpecTokens.Operator_NIN => EComparisonOperators.NIN,
                        Token<SpecTokens> v when v.Kind == SpecTokens.Operator_GT => EComparisonOperators.GT,
                        Token<SpecTokens> v when v.Kind == SpecTokens.Operator_LT => EComparisonOperators.LT,
                        Token<SpecTokens> v when v.Kind == SpecTokens.Operator_GEQ => EComparisonOperators.GEQ,
                        Token<SpecTokens> v when v.Kind == SpecTokens.Operator_LEQ => EComparisonOperators.LEQ,
                        Token<SpecTokens> v when v.Kind == SpecTokens.Operator_BAND => EComparisonOperators.BAND,
                        Token<SpecTokens> v when v.Kind == SpecTokens.Operator_BOR => EComparisonOperators.BOR,
                        Token<SpecTokens> v when v.Kind == SpecTokens.Operator_BXOR => EComparisonOperators.BXOR,
                        Token<SpecTokens> v when v.Kind == SpecTokens.Operator_STRCON => EComparisonOperators.STRCON,
                        Token<SpecTokens> v when v.Kind == SpecTokens.Operator_STRSTART => EComparisonOperators.STRSTART,
                        Token<SpecTokens> v when v.Kind == SpecTokens.Operator_STREND => EComparisonOperators.STREND,
                        Token<SpecTokens> v when v.Kind == SpecTokens.Operator_STREQ => EComparisonOperators.STREQ,
                        Token<SpecTokens> v when v.Kind == SpecTokens.Operator_BETWEEN => EComparisonOperators.BETWEEN,
                        _ => throw new InvalidOperationException("Only binary operators allowed as comparison")
                    },
                    Variable = var.variable,
                    Value = var.value,
                    FunctionName = var.functionName,
                    FunctionArguments = var.functionArguments
                });

        /// <summary>
        /// Builds a fresh ComparisonSpecification from the matched one, carrying over only the
        /// operator, variable, value, function name and arguments.
        /// </summary>
        public static readonly TokenListParser<SpecTokens, ComparisonSpecification> ComparisonOrIsNullParser =
                IsNullParser
                    .Or(IsNotNullParser)
                    .Or(ComparisonParser)
                    .Select(specObj => (pathObj: specObj, specObj: specObj))
                    .Select(a => new ComparisonSpecification { ComparisonOperator = a.pathObj.ComparisonOperator, Variable = a.pathObj.Variable, Value = a.pathObj.Value, FunctionName = a.pathObj.FunctionName, FunctionArguments = a.pathObj.FunctionArguments });

        /// <summary>
        /// Reparses a String token's text: it must open with "]:", and the characters after it up
        /// to any '+' become the value, so "]:42" gives "42".
        /// </summary>
        public static readonly TokenListParser<SpecTokens, string> LegacyValue =
            Token.EqualTo(SpecTokens.String).Apply(SpecTextParser.ExtractLegacyValue);

        /// <summary>
        /// Legacy form: '[' then an operator then a String token; the operator is mapped by its own
        /// switch, which must be kept in step with Operators and the one above, and the value
        /// passed through WithObjectValue with a null first argument.
        /// </summary>
        public static readonly TokenListParser<SpecTokens, ComparisonSpecification> LegacyFilterParser =
            Token.EqualTo(SpecTokens.LSquareBracket)
                .SelectMany(openSquareBracket => Operators, (openSquareBracket, op) => (openSquareBracket: openSquareBracket, op: op))
                .SelectMany(a => LegacyValue, (a, value) => ComparisonSpecification.WithObjectValue(null, a.op.Kind switch
                {
                    SpecTokens.Operator_EQ => EComparisonOperators.EQ,
                    SpecTokens.Operator_NEQ => EComparisonOperators.NEQ,
                    SpecTokens.Operator_IN => EComparisonOperators.IN,
                    SpecTokens.Operator_NIN => EComparisonOperators.NIN,
                    SpecTokens.Operator_GT => EComparisonOperators.GT,
                    SpecTokens.Operator_LT => EComparisonOperators.LT,
                    SpecTokens.Operator_GEQ => EComparisonOperators.GEQ,
                    SpecTokens.Operator_LEQ => EComparisonOperators.LEQ,
                    SpecTokens.Operator_BAND => EComparisonOperators.BAND,
                    SpecTokens.Operator_BOR => EComparisonOperators.BOR,
                    SpecTokens.Operator_BXOR => EComparisonOperators.BXOR,
                    SpecTokens.Operator_STRCON => EComparisonOperators.STRCON,
                    SpecTokens.Operator_STRSTART => EComparisonOperators.STRSTART,
                    SpecTokens.Operator_STREND => EComparisonOperators.STREND,
                    SpecTokens.Operator_STREQ => EComparisonOperators.STREQ,
                    SpecTokens.Operator_BETWEEN => EComparisonOperators.BETWEEN,
                    _ => throw new InvalidOperationException("Only binary operators allowed as comparison")
                }, value));

        /// <summary>
        /// A field path followed by either comparison form; the modern one is tried first, and the
        /// legacy one only gets a turn if that fails without consuming input. The result is copied
        /// with FieldName set, so Identifier price, Operator_GT and a JSON value give FieldName
        /// "price" with GT.
        /// </summary>
        public static readonly TokenListParser<SpecTokens, ComparisonSpecification> NewOrLegacySpecParser =
            FieldParser
                .SelectMany(fld => ComparisonOrIsNullParser.Or(LegacyFilterParser), (fld, spec) => (fld: fld, spec: spec))
                .Select(a => new ComparisonSpecification { ComparisonOperator = a.spec.ComparisonOperator, FieldName = a.fld, Variable = a.spec.Variable, Value = a.spec.Value, FunctionName = a.spec.FunctionName, FunctionArguments = a.spec.FunctionArguments });

        /// <summary>
        /// Casts the three leaf kinds to SpecificationBase so Or can combine parsers of different
        /// result types.
        /// </summary>
        public static readonly TokenListParser<SpecTokens, SpecificationBase> LeafExpression =
            TrueParser.Cast<SpecTokens, TrueSpecification, SpecificationBase>()
                .Or(FalseParser.Cast<SpecTokens, FalseSpecification, SpecificationBase>())
                .Or(NewOrLegacySpecParser.Cast<SpecTokens, ComparisonSpecification, SpecificationBase>());

        /// <summary>
        /// Parse.Ref is needed because OrExpressionParser is declared further down and is still
        /// null while this field initializes; the lambda reads it only when parsing runs. A
        /// parenthesized group is tried before a plain leaf.
        /// </summary>
        public static readonly TokenListParser<SpecTokens, SpecificationBase> Term =
            Parse.Ref(() => OrExpressionParser).Between(Token.EqualTo(SpecTokens.Paren_Open), Token.EqualTo(SpecTokens.Paren_Close))
                .Or(LeafExpression);

        /// <summary>
        /// Chain folds to the left, so a AND b AND c becomes ((a AND b) AND c).
        /// </summary>
        public static readonly TokenListParser<SpecTokens, SpecificationBase> AndExpressionParser =
            Parse.Chain(Token.EqualTo(SpecTokens.BoolOperator_AND), Term, (_, left, right) => new BooleanSpecification { LeftSpecification = left, RightSpecification = right, SpecOperator = EBooleanOperators.AND });
        /// <summary>
        /// Built on top of AndExpressionParser, so AND binds tighter: a OR b AND c parses as a OR
        /// (b AND c).
        /// </summary>
        public static readonly TokenListParser<SpecTokens, SpecificationBase> OrExpressionParser =
            Parse.Chain(Token.EqualTo(SpecTokens.BoolOperator_OR), AndExpressionParser, (_, left, right) => new BooleanSpecification { LeftSpecification = left, RightSpecification = right, SpecOperator = EBooleanOperators.OR });

        /// <summary>
        /// AtEnd makes parsing fail unless every token is consumed, so trailing tokens are an error
        /// rather than being ignored.
        /// </summary>
        public static readonly TokenListParser<SpecTokens, SpecificationBase> Parser = OrExpressionParser.AtEnd();
    }

    /// <summary>
    /// Character-level parsers applied to the text of single tokens by SpecParser.
    /// </summary>
    public class SpecTextParser
    {
        /// <summary>
        /// Requires '$' followed by one or more letters or digits and returns them without the '$';
        /// a lone "$" fails.
        /// </summary>
        public static readonly TextParser<string> ExtractVariableName =
            Character.EqualTo('$').SelectMany(dollar => Character.LetterOrDigit.AtLeastOnce(), (dollar, chars) => new string(chars));

        /// <summary>
        /// Matches "]" then ":" and collects every following character up to a '+'; an empty
        /// remainder yields an empty string.
        /// </summary>
        public static readonly TextParser<string> ExtractLegacyValue =
            Character.EqualTo(']').SelectMany(closeBracket => Character.EqualTo(':'), (closeBracket, colon) => (closeBracket: closeBracket, colon: colon))
                .SelectMany(a => Character.Except(c => c == '+', "String without + sign").Many(), (a, chars) => new string(chars));
    }
}
