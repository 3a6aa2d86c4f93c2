using Newtonsoft.Json.Linq;
using Renbevia.Modules.Specification;
using static Renbevia.Modules.Specification.EComparisonOperators;

namespace TalneRia.Tests.Specification;

public class SingleJsonSpecificationSourceTests
{
    /// <summary>
    /// Covers a number, a numeric string, an array, an entity reference, an explicit null, and an
    /// object array where one element lacks "sku".
    /// </summary>
    private static readonly JObject Entity = JObject.Parse("""
        {
          "id": "3f2504e0-4f89-11d3-9a0c-0305e82c3301",
          "name": "Bob Smith",
          "age": 42,
          "height": "180",
          "tags": ["a", "b"],
          "owner": { "entityId": "e-1" },
          "nothing": null,
          "items": [ { "sku": 1 }, { "other": 2 }, { "sku": 3 } ]
        }
        """);

    private static readonly SingleJsonSpecificationSource Source = new(Entity);

    private static bool Matches(string field, EComparisonOperators op, string json) =>
        Source.Matches(ComparisonSpecification.WithJsonValue(field, op, json));

    [Fact]
    public async Task Matches_queries_and_selects()
    {
        var spec = ComparisonSpecification.WithJsonValue("age", GEQ, "18").And(ComparisonSpecification.WithJsonValue("name", STRSTART, "\"bob\""));
        Assert.True(Source.Matches(spec));
        Assert.True(Source.Matches(spec.ToResolved().RightToList().Single()));
        Assert.Same(Entity, (await Source.Query(spec)).Single());
        Assert.Equal(1, await Source.CountValues(spec));
        Assert.Same(Entity, await Source.FirstOrNull(spec));
        // A path through an array collects the field from each element that has it, giving [1, 3].
        Assert.Equal(new JArray(1, 3), (await Source.SelectValues(spec, "items.sku")).Single());

        var miss = ComparisonSpecification.WithJsonValue("age", LT, "18");
        Assert.Empty(await Source.Query(miss));
        Assert.Equal(0, await Source.CountValues(miss));
        Assert.Null(await Source.FirstOrNull(miss));
        Assert.Empty(await Source.SelectValues(miss, "age"));
        // A missing path yields no values rather than a null entry.
        Assert.Empty(await Source.SelectValues(TrueSpecification.INSTANCE, "missing"));
    }

    [Fact]
    public void EQ_with_arrays_and_nulls()
    {
        // EQ on an array field matches one contained element, or the whole array in the same
        // order.
        Assert.True(Matches("tags", EQ, "\"b\""));
        Assert.True(Matches("tags", EQ, "[\"a\",\"b\"]"));
        Assert.False(Matches("tags", EQ, "[\"b\",\"a\"]"));
        Assert.True(Matches("nothing", EQ, "null"));
        // A missing field counts as equal to null.
        Assert.True(Matches("missing", EQ, "null"));
        Assert.False(Matches("name", EQ, "null"));
        Assert.True(Matches("name", NEQ, "null"));
        // Comparing a scalar field with an array value throws.
        Assert.Throws<Exception>(() => Matches("age", EQ, "[42]"));
    }

    [Fact]
    public void IN_and_NIN_with_entity_ids_guids_and_non_arrays()
    {
        // An object holding entityId compares by that id.
        Assert.True(Matches("owner", IN, "[\"e-1\"]"));
        Assert.True(Matches("owner", EQ, "\"e-1\""));
        var withGuid = new SingleJsonSpecificationSource(new JObject { ["id"] = new JValue(Guid.Parse("3f2504e0-4f89-11d3-9a0c-0305e82c3301")) });
        // A Guid value matches its string form.
        Assert.True(withGuid.Matches(ComparisonSpecification.WithJsonValue("id", IN, "[\"3f2504e0-4f89-11d3-9a0c-0305e82c3301\"]")));
        Assert.True(Matches("tags", IN, "[\"x\",\"b\"]"));
        Assert.False(Matches("tags", NIN, "[\"x\",\"b\"]"));
        // Membership is type-sensitive: the number 42 is not in ["42"]. A non-array value makes
        // both IN and NIN false.
        Assert.True(Matches("age", NIN, "[\"42\"]"));
        Assert.False(Matches("age", IN, "42"));
        Assert.False(Matches("age", NIN, "42"));
    }

    [Fact]
    public void Ordering_compares_numbers_and_numeric_strings_as_decimals()
    {
        // Numbers and numeric strings compare as decimals, so 9.6 < 10. A non-numeric string makes
        // every ordering false.
        var weighed = new SingleJsonSpecificationSource(JObject.Parse("{\"w\": 9.6, \"big\": 1e20}"));
        Assert.True(weighed.Matches(ComparisonSpecification.WithJsonValue("w", LT, "10")));
        Assert.False(weighed.Matches(ComparisonSpecification.WithJsonValue("w", GEQ, "10")));
        Assert.True(weighed.Matches(ComparisonSpecification.WithJsonValue("big", GT, "1")));
        Assert.True(Matches("age", GT, "41"));
        Assert.True(Matches("age", GEQ, "42"));
        Assert.True(Matches("age", LT, "\"43\""));
        Assert.True(Matches("height", LEQ, "180"));
        Assert.False(Matches("name", GT, "1"));
        Assert.False(Matches("name", LEQ, "1"));
    }

    [Fact]
    public void String_operators_ignore_case()
    {
        Assert.True(Matches("name", STREQ, "\"BOB SMITH\""));
        Assert.True(Matches("name", STRCON, "\"OB S\""));
        Assert.True(Matches("name", STRSTART, "\"bob\""));
        Assert.True(Matches("name", STREND, "\"SMITH\""));
        // String operators compare numbers by their text. Arrays never match them.
        Assert.True(Matches("age", STREQ, "\"42\""));
        Assert.False(Matches("tags", STRCON, "\"a\""));
    }

    [Fact]
    public void Paths_through_arrays_and_unevaluated_functions()
    {
        // A path through an array matches if any element matches.
        Assert.True(Matches("items.sku", EQ, "3"));
        Assert.False(Matches("items.sku", EQ, "2"));
        // Select returns null when the path continues into a string.
        Assert.Null(SingleJsonSpecificationSource.Select(Entity, "name.first"));
        var function = new ComparisonSpecification { FieldName = "age", ComparisonOperator = LT, FunctionName = "now" };
        // An unevaluated function throws when it is reached. False AND skips the right operand, so
        // it is never evaluated there.
        Assert.Throws<InvalidOperationException>(() => Source.Matches(function));
        Assert.False(Source.Matches(FalseSpecification.INSTANCE.And(function)));
    }
}
