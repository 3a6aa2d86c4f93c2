using Newtonsoft.Json.Linq;
using Renbevia.Modules.Specification;
using static Renbevia.Modules.Specification.EComparisonOperators;

namespace TalneRia.Tests.Specification;

public class SpecificationTreeTests
{
    private static ComparisonSpecification Cmp(string field, object value) => ComparisonSpecification.WithObjectValue(field, EQ, value);

    [Fact]
    public void Builds_and_rewrites_a_tree()
    {
        var spec = Cmp("a", 1).And(ComparisonSpecification.WithVariable("b", EQ, "x")).Or(Cmp("c", "z"));
        var rewritten = spec.ScopedTo("order").AssignVariables(new VariableAssignment(new() { ["x"] = 5 }));
        // ScopedTo prefixes every field name, and AssignVariables replaces $x with 5. Strings
        // print quoted.
        Assert.Equal("(((order.a EQ 1) AND (order.b EQ 5)) OR (order.c EQ \"z\"))", rewritten.ToString());
        Assert.Equal("(order.a EQ 1)", Cmp("a", 1).And(TrueSpecification.INSTANCE).ScopedTo("order").Simplify().ToString());
    }

    [Fact]
    public void AndAll_and_OrAll_nest_left_and_have_identities()
    {
        // AndAll and OrAll nest to the left.
        Assert.Equal("(((a EQ 1) AND (b EQ 2)) AND (c EQ 3))", new SpecificationBase[] { Cmp("a", 1), Cmp("b", 2), Cmp("c", 3) }.AndAll().ToString());
        // The instance comes first, followed by the given sequences in order.
        Assert.Equal("(((s EQ 0) AND (a EQ 1)) AND (b EQ 2))", Cmp("s", 0).AndAll(new[] { Cmp("a", 1) }, new[] { Cmp("b", 2) }).ToString());
        Assert.Equal("(((a EQ 1) OR (b EQ 2)) OR (c EQ 3))", new SpecificationBase[] { Cmp("a", 1), Cmp("b", 2), Cmp("c", 3) }.OrAll().ToString());
        // An empty AND is True and an empty OR is False.
        Assert.IsType<TrueSpecification>(Array.Empty<SpecificationBase>().AndAll());
        Assert.IsType<FalseSpecification>(Array.Empty<SpecificationBase>().OrAll());
        var right = Cmp("a", 1);
        // And on a null left returns the right operand itself.
        Assert.Same(right, ((SpecificationBase)null!).And(right));
        // With nothing to add, AndAll returns the same instance.
        Assert.Same(right, right.AndAll());
    }

    [Fact]
    public void Fold_is_pre_order_and_Map_bottom_up()
    {
        var spec = Cmp("a", 1).And(Cmp("b", 2).Or(Cmp("c", 3)));
        var order = spec.Fold(new List<string>(), (acc, s) => { acc.Add(s is ComparisonSpecification c ? c.FieldName : ((BooleanSpecification)s).SpecOperator.ToString()); return acc; });
        // Fold visits each node before its children, left before right.
        Assert.Equal(new[] { "AND", "a", "OR", "b", "c" }, order);

        var seen = new List<string>();
        spec.Map<BooleanSpecification>(b => { seen.Add(b.SpecOperator.ToString()); return b; });
        // Map visits children before their parent.
        Assert.Equal(new[] { "OR", "AND" }, seen);

        var mapped = spec.Map<ComparisonSpecification, string>(c => c.FieldName == "b" ? "stop at b" : c);
        // A string result is a Left that stops the mapping and is returned.
        Assert.Equal("stop at b", mapped.LeftToList().Single());
    }

    [Fact]
    public void AssignVariable_fills_only_the_named_variable()
    {
        var spec = ComparisonSpecification.WithVariable("a", EQ, "x").And(ComparisonSpecification.WithVariable("b", GT, "y"));
        // Unassigned variables print as $name.
        Assert.Equal("((a EQ \"v\") AND (b GT $y))", spec.AssignVariable("x", new JValue("v")).ToString());
        Assert.Equal("((a EQ $x) AND (b GT $y))", spec.AssignVariables(new VariableAssignment(new())).ToString());
    }

    [Fact]
    public void RemoveUnassignedVariables_then_Simplify_keeps_the_rest()
    {
        var spec = ComparisonSpecification.WithVariable("a", EQ, "x").And(Cmp("b", 2));
        // Comparisons still holding a variable are removed, and Simplify collapses the AND to the
        // remaining comparison.
        Assert.Equal("(b EQ 2)", spec.RemoveUnassignedVariables().Simplify().ToString());
    }

    [Fact]
    public void Simplify_applies_the_and_or_identities_at_the_top()
    {
        var x = Cmp("x", 1);
        // Simplify returns the surviving operand itself, not a copy.
        Assert.Same(x, TrueSpecification.INSTANCE.And(x).Simplify());
        Assert.Same(x, x.And(TrueSpecification.INSTANCE).Simplify());
        Assert.IsType<FalseSpecification>(FalseSpecification.INSTANCE.And(x).Simplify());
        Assert.IsType<FalseSpecification>(x.And(FalseSpecification.INSTANCE).Simplify());
        Assert.IsType<TrueSpecification>(x.Or(TrueSpecification.INSTANCE).Simplify());
        Assert.Same(x, FalseSpecification.INSTANCE.Or(x).Simplify());
        Assert.Same(x, x.Or(FalseSpecification.INSTANCE).Simplify());
        var kept = x.And(Cmp("y", 2));
        // With nothing to simplify, Simplify returns the same instance.
        Assert.Same(kept, kept.Simplify());
    }
}
