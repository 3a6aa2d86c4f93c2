using Newtonsoft.Json.Linq;
using Renbevia.Modules.Specification;
using static Renbevia.Modules.Specification.EComparisonOperators;

namespace TalneRia.Tests.Specification;

public class ResolvedSpecificationTests
{
    [Fact]
    public void Resolves_and_simplifies_a_tree()
    {
        var spec = ComparisonSpecification.WithObjectValue("a", EQ, 1)
            .And(ComparisonSpecification.WithJsonValue("b", IN, "[]").Or(TrueSpecification.INSTANCE));
        // ToResolved returns errors as Left and the resolved tree as Right.
        var resolved = spec.ToResolved().RightToList().Single();
        Assert.Equal("((a EQ 1) AND ((b IN []) OR true))", resolved.ToString());
        // IN on an empty array is false, false OR true is true, and a AND true reduces to the
        // comparison alone.
        Assert.Equal(new ResolvedComparisonSpecification("a", EQ, new JValue(1)), resolved.Simplify());
    }

    [Fact]
    public void ToResolved_handles_every_node_kind()
    {
        Assert.IsType<ResolvedTrueSpecification>(TrueSpecification.INSTANCE.ToResolved().RightToList().Single());
        Assert.IsType<ResolvedFalseSpecification>(FalseSpecification.INSTANCE.ToResolved().RightToList().Single());
        var comparison = Assert.IsType<ResolvedComparisonSpecification>(ComparisonSpecification.WithJsonValue("a", GT, "5").ToResolved().RightToList().Single());
        Assert.Equal(5, comparison.Value.Value<int>());
        Assert.IsType<ResolvedBooleanSpecification>(TrueSpecification.INSTANCE.Or(FalseSpecification.INSTANCE).ToResolved().RightToList().Single());
    }

    [Theory]
    [InlineData("$v", null, "Specification contains unassigned variable '$v'")]
    [InlineData(null, "now", "Specification contains unevaluated function call 'now'")]
    [InlineData(null, null, "Comparison on 'a' has a value that is not valid JSON")]
    public void ToResolved_error_texts(string? variable, string? function, string error)
    {
        // The value is malformed JSON in every case, so the expected text shows the precedence:
        // unassigned variable, then function call, then invalid JSON.
        var spec = new ComparisonSpecification { FieldName = "a", Variable = variable?.TrimStart('$'), FunctionName = function, Value = "{not json" };
        // The comparison sits under an AND, so errors must surface from inside the tree.
        Assert.Equal(error, TrueSpecification.INSTANCE.And(spec).ToResolved().LeftToList().Single());
    }

    [Fact]
    public void Simplify_of_resolved_trees()
    {
        var x = new ResolvedComparisonSpecification("x", EQ, new JValue(1));
        // An empty IN never matches and an empty NIN always does. Simplify folds both into
        // constants.
        Assert.IsType<ResolvedFalseSpecification>(new ResolvedComparisonSpecification("x", IN, new JArray()).Simplify());
        Assert.IsType<ResolvedTrueSpecification>(new ResolvedComparisonSpecification("x", NIN, new JArray()).Simplify());
        Assert.Same(x, new ResolvedComparisonSpecification("x", IN, new JArray()).Or(x).Simplify());
        Assert.IsType<ResolvedTrueSpecification>(x.Or(new ResolvedComparisonSpecification("x", NIN, new JArray())).Simplify());
        Assert.IsType<ResolvedFalseSpecification>(x.And(x.And(ResolvedFalseSpecification.INSTANCE)).Simplify());
        Assert.Same(x, ResolvedTrueSpecification.INSTANCE.And(x).Simplify());
        Assert.IsType<ResolvedTrueSpecification>(Array.Empty<ResolvedSpecification>().AndAll());
        Assert.IsType<ResolvedFalseSpecification>(Array.Empty<ResolvedSpecification>().OrAll());
        // Simplify keeps duplicate operands, and the resolved nodes compare by value.
        Assert.Equal(x.And(x), new ResolvedComparisonSpecification("x", EQ, new JValue(1)).And(x).Simplify());
    }
}
