using Renbevia.Modules.Specification;
using Renbevia.Sdk.Data;
using Specification.Parser;

namespace TalneRia.Tests.SpecificationParser;

public class SpecificationParserTests
{
    private static readonly global::Specification.Parser.SpecificationParser Parser = new();

    /// <summary>
    /// Fails the test with the parser's joined error text when the result is Left, and requires
    /// exactly one parsed spec.
    /// </summary>
    private static SpecificationBase Parse(string text)
    {
        var result = Parser.ParseSpec(text);
        Assert.True(result.IsRight, string.Join("", result.LeftToList()));
        return result.RightToList().Single();
    }

    private static ComparisonSpecification Comparison(string text) => Assert.IsType<ComparisonSpecification>(Parse(text));

    [Fact]
    public void Parses_a_filter_into_a_tree()
    {
        var spec = Assert.IsType<BooleanSpecification>(Parse("(age GEQ 18 AND name EQ \"Bob\")"));
        Assert.Equal(EBooleanOperators.AND, spec.SpecOperator);
        var left = Assert.IsType<ComparisonSpecification>(spec.LeftSpecification);
        // Numeric literals come back as their source text, so 18 is the string "18".
        Assert.Equal(("age", EComparisonOperators.GEQ, "18"), (left.FieldName, left.ComparisonOperator, left.Value));
        var right = Assert.IsType<ComparisonSpecification>(spec.RightSpecification);
        // String values keep their quotes: the stored value is "\"Bob\"", not Bob.
        Assert.Equal(("name", EComparisonOperators.EQ, "\"Bob\""), (right.FieldName, right.ComparisonOperator, right.Value));
    }

    [Fact]
    public async Task Formats_a_tree_and_a_resolved_tree()
    {
        var formatter = new SpecificationFormatter();
        var spec = ComparisonSpecification.WithObjectValue("a", EComparisonOperators.EQ, 1)
            .Or(ComparisonSpecification.WithObjectValue("b", EComparisonOperators.LT, 2))
            .And(ComparisonSpecification.WithVariable("c", EComparisonOperators.IN, "v"));
        // The formatter brackets only the OR that sits under the AND, and writes a variable back
        // with its $ prefix.
        Assert.Equal("(a EQ 1 OR b LT 2) AND c IN $v", await formatter.SpecificationToString(spec));

        var resolved = new ResolvedBooleanSpecification(
            new ResolvedComparisonSpecification("a", EComparisonOperators.STREQ, "x"),
            new ResolvedBooleanSpecification(ResolvedTrueSpecification.INSTANCE, ResolvedFalseSpecification.INSTANCE, EBooleanOperators.OR),
            EBooleanOperators.AND);
        // A resolved STREQ value is written quoted, and the nested OR is bracketed under the AND.
        Assert.Equal("a STREQ \"x\" AND (true OR false)", await formatter.SpecificationToString(resolved));
    }

    /// <summary>
    /// The symbols &amp;, | and ^ map to the same operators as BAND, BOR and BXOR.
    /// </summary>
    [Theory]
    [InlineData("x EQ 1", EComparisonOperators.EQ)]
    [InlineData("x NEQ 1", EComparisonOperators.NEQ)]
    [InlineData("x IN [1]", EComparisonOperators.IN)]
    [InlineData("x NIN [1]", EComparisonOperators.NIN)]
    [InlineData("x GT 1", EComparisonOperators.GT)]
    [InlineData("x LT 1", EComparisonOperators.LT)]
    [InlineData("x GEQ 1", EComparisonOperators.GEQ)]
    [InlineData("x LEQ 1", EComparisonOperators.LEQ)]
    [InlineData("x BETWEEN [1,2]", EComparisonOperators.BETWEEN)]
    [InlineData("x STRCON \"a\"", EComparisonOperators.STRCON)]
    [InlineData("x STRSTART \"a\"", EComparisonOperators.STRSTART)]
    [InlineData("x STREND \"a\"", EComparisonOperators.STREND)]
    [InlineData("x STREQ \"a\"", EComparisonOperators.STREQ)]
    [InlineData("x BAND 1", EComparisonOperators.BAND)]
    [InlineData("x BOR 1", EComparisonOperators.BOR)]
    [InlineData("x BXOR 1", EComparisonOperators.BXOR)]
    [InlineData("x & 1", EComparisonOperators.BAND)]
    [InlineData("x | 1", EComparisonOperators.BOR)]
    [InlineData("x ^ 1", EComparisonOperators.BXOR)]
    public void Every_operator_word_and_symbol(string text, EComparisonOperators op)
    {
        Assert.Equal(op, Comparison(text).ComparisonOperator);
    }

    [Fact]
    public void And_binds_tighter_than_or_and_chains_nest_left()
    {
        // || and && are accepted for OR and AND. Because AND binds tighter, OR is the root here,
        // and the AND chain nests left as ((b AND c) AND d).
        var or = Assert.IsType<BooleanSpecification>(Parse("a EQ 1 || b EQ 2 && c EQ 3 AND d EQ 4"));
        Assert.Equal(EBooleanOperators.OR, or.SpecOperator);
        var and = Assert.IsType<BooleanSpecification>(or.RightSpecification);
        // ToString brackets every node, so grouping shows directly in the text.
        Assert.Equal("(((b EQ 2) AND (c EQ 3)) AND (d EQ 4))", and.ToString());

        // Explicit parentheses override precedence, which puts AND at the root.
        Assert.Equal("(((a EQ 1) OR (b EQ 2)) AND (c EQ 3))", Parse("(a EQ 1 OR b EQ 2) AND c EQ 3").ToString());
    }

    [Fact]
    public void Values_variables_and_function_calls()
    {
        // An object literal is kept as compact JSON text, with escapes and literal types
        // preserved.
        Assert.Equal("{\"a\":[1,2.5,null,true,false,\"s\\\"q\"]}", Comparison("x.y EQ {\"a\":[1,2.5,null,true,false,\"s\\\"q\"]}").Value);
        Assert.Equal("x.y", Comparison("x.y EQ 1").FieldName);

        var variable = Comparison("x EQ $limit1");
        // The variable name is stored without $, and Value stays null.
        Assert.Equal(("limit1", null), (variable.Variable, variable.Value));

        var none = Comparison("due LT now()");
        // Function arguments are stored as a compact JSON array, and a call with no arguments
        // gives "[]".
        Assert.Equal(("now", "[]"), (none.FunctionName, none.FunctionArguments));
        var several = Comparison("due LT addDays(\"now\", 3)");
        Assert.Equal(("addDays", "[\"now\",3]"), (several.FunctionName, several.FunctionArguments));
    }

    [Fact]
    public void Null_checks_legacy_form_and_constants()
    {
        var isNull = Comparison("x ISNULL");
        // ISNULL is rewritten to EQ with the text "null", so it parses the same as x EQ null.
        Assert.Equal(("x", EComparisonOperators.EQ, "null"), (isNull.FieldName, isNull.ComparisonOperator, isNull.Value));
        Assert.Equal(EComparisonOperators.NEQ, Comparison("x ISNOTNULL").ComparisonOperator);

        var legacy = Comparison("name[STRCON]:Bob Smith");
        // The legacy field[OP]:value form takes the rest of the text unquoted, spaces included,
        // and stores it as a quoted string.
        Assert.Equal(("name", EComparisonOperators.STRCON, "\"Bob Smith\""), (legacy.FieldName, legacy.ComparisonOperator, legacy.Value));

        Assert.IsType<TrueSpecification>(Parse("true"));
        Assert.IsType<FalseSpecification>(Parse("(false)"));
    }

    /// <summary>
    /// Contains rather than Equal, because the full message may carry more than this fragment.
    /// </summary>
    [Theory]
    [InlineData("x EQ 1 y", "unexpected identifier `y`")]
    [InlineData("x FOO 1", "unexpected identifier `FOO`")]
    [InlineData("x EQ 1 +", "unexpected `+`")]
    [InlineData("x EQ", "unexpected end of input")]
    public void Bad_text_gives_the_parser_message(string text, string message)
    {
        var result = Parser.ParseSpec(text);
        Assert.Contains(message, result.LeftToList().Single());
    }

    [Fact]
    public async Task Formatted_text_parses_back_to_the_same_tree()
    {
        var formatter = new SpecificationFormatter();
        var text = "(a EQ 1 OR b BAND 4) AND c IN [\"x\"] OR d STREQ $v AND e LT addDays(\"now\", 3)";
        var spec = Parse(text);
        var formatted = await formatter.SpecificationToString(spec);
        // Reparsing formatted text must give the same tree. Formatting that tree again must give
        // identical text, so formatting is stable after one pass.
        Assert.Equal(spec.ToString(), Parse(formatted).ToString());
        Assert.Equal(formatted, await formatter.SpecificationToString(Parse(formatted)));
    }

    [Fact]
    public void Parses_every_string_that_DataFilter_writes()
    {
        var filters = new[]
        {
            DataFilter.Equals("name", "Bob"), DataFilter.NotEquals("n", (string?)null),
            DataFilter.GreaterThan("a", 1), DataFilter.GreaterThan("a", 1L), DataFilter.GreaterThan("a", 2.5),
            DataFilter.LessThan("a", 1), DataFilter.GreaterThanOrEqual("a", 1), DataFilter.LessThanOrEqual("a", 1.5),
            DataFilter.Between("age", 18, 65), DataFilter.Between("w", 0.5, 1.5),
            DataFilter.In("tags", "a", "b"), DataFilter.In("ids", Array.Empty<int>()), DataFilter.NotIn("ids", new List<int> { 1 }),
            DataFilter.Contains("s", "x"), DataFilter.StartsWith("s", "x"), DataFilter.EndsWith("s", "x"),
            DataFilter.EqualsIgnoreCase("s", "X"), DataFilter.BitwiseAnd("f", 4), DataFilter.BitwiseOr("f", 4),
            DataFilter.BitwiseXor("f", 4),
        };
        foreach (var filter in filters)
        {
            // Covers null, long, double, empty In lists and list arguments; each must parse to a
            // single comparison.
            Assert.IsType<ComparisonSpecification>(Parse(filter));
        }

        var nested = Parse(DataFilter.And(filters[0], DataFilter.Or(filters[1], filters[2])));
        // Composed filters become a nested boolean tree with the inner OR under the AND.
        Assert.Equal("((name EQ \"Bob\") AND ((n NEQ null) OR (a GT 1)))", nested.ToString());
    }
}
