/*
 * Rewrites comparisons through Map, prefixing each field path with a scope and a dot, so "price"
 * under "order" becomes "order.price".
 */
namespace Renbevia.Modules.Specification;

public static class SpecificationExtensions
{
    public static SpecificationBase ScopedTo(this SpecificationBase spec, string scope) =>
        spec.Map<ComparisonSpecification>(cspec =>
            ComparisonSpecification.WithJsonValue(
                scope + "." + cspec.FieldName,
                cspec.ComparisonOperator,
                cspec.Value,
                cspec.Variable));
}
