using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Renbevia.Modules.Specification;
using Renbevia.Modules.Specification.Dtos;
using static Renbevia.Modules.Specification.EComparisonOperators;

namespace TalneRia.Tests.Specification;

public class SolverAndJsonTests
{
    /// <summary>
    /// Each input pairs a specification with a source holding one entity.
    /// </summary>
    private static SpecificationWithSource Input(string name, string entity, SpecificationBase spec) =>
        new() { InputName = name, Specification = spec, Source = new SingleJsonSpecificationSource(JObject.Parse(entity)) };

    [Fact]
    public async Task Solves_two_inputs_sharing_a_variable()
    {
        // The shared variable "cust" needs one value that both order.customer and customer.id
        // equal.
        var solution = await new SpecificationSolver().Solve(new SpecificationProblem
        {
            Sources =
            [
                Input("order", "{\"customer\":\"c-7\",\"total\":12}", ComparisonSpecification.WithVariable("customer", EQ, "cust")),
                Input("customer", "{\"id\":\"c-7\",\"vip\":true}",
                    ComparisonSpecification.WithVariable("id", EQ, "cust").And(ComparisonSpecification.WithJsonValue("vip", EQ, "true"))),
            ]
        });

        Assert.True(solution.Solved);
        Assert.Equal("c-7", solution.VariableAssignments.GetValueOf("cust"));
        // Outputs keep the order of the inputs.
        Assert.Equal(new[] { "order", "customer" }, solution.Outputs.Select(o => o.InputName));
        Assert.All(solution.Outputs, o => Assert.NotNull(o.FirstCandidate));
    }

    [Fact]
    public async Task Unsolvable_problem_returns_not_solved()
    {
        var solution = await new SpecificationSolver().Solve(new SpecificationProblem
        {
            Sources =
            [
                Input("order", "{\"customer\":\"c-7\"}", ComparisonSpecification.WithVariable("customer", EQ, "cust")),
                Input("customer", "{\"id\":\"c-8\"}", ComparisonSpecification.WithVariable("id", EQ, "cust")),
            ]
        });

        Assert.False(solution.Solved);
        // When nothing fits, Solved is false and VariableAssignments is null.
        Assert.Null(solution.VariableAssignments);
    }

    [Fact]
    public void Writes_and_reads_trees_with_type()
    {
        var converter = new SpecificationJsonConverter();
        SpecificationBase spec = ComparisonSpecification.WithObjectValue("a", GT, 1).Or(TrueSpecification.INSTANCE);
        var json = JsonConvert.SerializeObject(spec, converter);
        // Every node carries a "$type" discriminator.
        Assert.Equal("BooleanSpecification", JObject.Parse(json)["$type"]!.Value<string>());
        Assert.Equal("ComparisonSpecification", JObject.Parse(json)["LeftSpecification"]!["$type"]!.Value<string>());
        var back = JsonConvert.DeserializeObject<SpecificationBase>(json, converter);
        Assert.Equal(spec.ToString(), back!.ToString());
        var left = JsonConvert.SerializeObject(((BooleanSpecification)spec).LeftSpecification, converter);
        // A concrete subtype can be read directly.
        Assert.Equal("(a GT 1)", JsonConvert.DeserializeObject<ComparisonSpecification>(left, converter)!.ToString());

        SpecificationDtoBase dto = new BooleanSpecificationDto
        {
            SpecOperator = EBooleanOperators.AND,
            LeftSpecification = new ComparisonSpecificationDto { FieldName = "a", ComparisonOperator = STREQ, Value = "\"x\"" },
            RightSpecification = new FalseSpecificationDto(),
        };
        var dtoJson = JsonConvert.SerializeObject(dto, converter);
        // DTO property names come out camel-cased, unlike the PascalCase specification names
        // above, and DTOs use the same "$type" names.
        Assert.Equal("ComparisonSpecification", JObject.Parse(dtoJson)["leftSpecification"]!["$type"]!.Value<string>());
        var dtoBack = Assert.IsType<BooleanSpecificationDto>(JsonConvert.DeserializeObject<SpecificationDtoBase>(dtoJson, converter));
        Assert.Equal(STREQ, Assert.IsType<ComparisonSpecificationDto>(dtoBack.LeftSpecification).ComparisonOperator);
        Assert.IsType<FalseSpecificationDto>(dtoBack.RightSpecification);
    }

    [Fact]
    public void Missing_type_throws()
    {
        var ex = Assert.Throws<Exception>(() => JsonConvert.DeserializeObject<SpecificationBase>("{\"FieldName\":\"a\"}", new SpecificationJsonConverter()));
        // Reading without "$type" throws with exactly this message.
        Assert.Equal("Missing discriminator field '$type'", ex.Message);
    }
}
