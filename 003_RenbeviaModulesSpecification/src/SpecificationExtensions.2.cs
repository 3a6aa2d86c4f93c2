namespace Renbevia.Modules.Specification;

public static class SpecificationExtensions
{
    /// <summary>
    /// Convert the spec to a "scoped" spec. Works for example:
    /// A projection is scoped to the RelationFieldName "then"
    /// and the FieldName "data.car": "$then.data.car"
    /// </summary>
    public static SpecificationBase ScopedTo(this SpecificationBase spec, string scope)
    {
        return spec.Map<ComparisonSpecification>(cspec => ComparisonSpecification.WithJsonValue(
            scope + "." + cspec.FieldName, cspec.ComparisonOperator,
            cspec.Value, cspec.Variable
        ));
    }
}
