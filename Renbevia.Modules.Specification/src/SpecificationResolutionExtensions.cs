/*
 * Converts a specification tree into its resolved form, or returns a message saying why it cannot.
 * True, False and boolean nodes map to their resolved counterparts. A comparison must have no
 * variable and no function name, and its value must parse as JSON.
 */
using LanguageExt;

namespace Renbevia.Modules.Specification;

public static class SpecificationResolutionExtensions
{
    public static Either<string, ResolvedSpecification> ToResolved(this SpecificationBase specification)
    {
        switch (specification)
        {
            case TrueSpecification:
                return ResolvedTrueSpecification.INSTANCE;
            case FalseSpecification:
                return ResolvedFalseSpecification.INSTANCE;
            case BooleanSpecification booleanSpecification:
                // SelectMany on Either short-circuits: if the left subtree gives an error, the
                // right subtree is never resolved and the left message is returned.
                return booleanSpecification.LeftSpecification.ToResolved().SelectMany(left =>
                    booleanSpecification.RightSpecification.ToResolved(),
                    (left, right) => (ResolvedSpecification)new ResolvedBooleanSpecification(left, right, booleanSpecification.SpecOperator));
            case ComparisonSpecification comparisonSpecification:
                // Variables are checked before functions, so a comparison that has both reports
                // the variable.
                if (comparisonSpecification.Variable != null)
                {
                    return $"Specification contains unassigned variable '${comparisonSpecification.Variable}'";
                } else if (comparisonSpecification.FunctionName != null)
                {
                    return $"Specification contains unevaluated function call '{comparisonSpecification.FunctionName}'";
                }

                try
                {
                    return new ResolvedComparisonSpecification(comparisonSpecification.FieldName,
                        comparisonSpecification.ComparisonOperator,
                        comparisonSpecification.GetValue());
                }
                catch (Newtonsoft.Json.JsonException)
                {
                    return $"Comparison on '{comparisonSpecification.FieldName}' has a value that is not valid JSON";
                }
            default:
                return $"Cannot resolve specification of type {specification.GetType().Name}";
        }
    }
}
