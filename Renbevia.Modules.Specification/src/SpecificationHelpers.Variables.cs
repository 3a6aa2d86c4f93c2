namespace Renbevia.Modules.Specification;

using Newtonsoft.Json.Linq;

public static partial class SpecificationHelpers
{
    /// <summary>
    /// Fills in only comparisons whose Variable equals varName; the rebuilt comparison carries no
    /// variable any more.
    /// </summary>
    public static SpecificationBase AssignVariable(this SpecificationBase spec, string varName, JToken varValue)
    {
        return spec.Map<ComparisonSpecification>((compSpec) =>
        {
            if (compSpec.Variable != varName)
            {
                return compSpec;
            }
            // A null varValue yields a comparison against JSON null.
            return ComparisonSpecification.WithObjectValue(compSpec.FieldName, compSpec.ComparisonOperator, varValue);
        });
    }

    // Removes all specificationns not containing any assignments of variables. Variables explicitly assigned to null would be included in the resulting specification
    // we can be sure that the resulting specifictation can be evaluated at the external service source assuming it is given all known variable values
    public static SpecificationBase RemoveUnassignedVariables(this SpecificationBase spec)
    {
        // Any comparison still bound to a variable becomes true, so the rest can be evaluated
        // without it; run Simplify afterwards to drop the true nodes.
        return spec.Map<ComparisonSpecification>((compSpec) =>
        {
            if (compSpec.Variable != null)
            {
                return TrueSpecification.INSTANCE;
            }
            return compSpec;
        });
    }
}
