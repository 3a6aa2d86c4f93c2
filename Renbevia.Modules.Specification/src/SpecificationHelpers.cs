namespace Renbevia.Modules.Specification;

/// <summary>
/// Comparisons without a variable, or with an unassigned one, come back unchanged. Assigned ones
/// are rebuilt from field, operator and the assigned value alone.
/// </summary>
public static partial class SpecificationHelpers
{
    /// <summary>
    /// Takes a Specification and produces a new Specification with all variables assigned according to a mapping
    /// Note that the returned specification will not have any values assigned for non-mapped variables
    /// </summary>
    public static SpecificationBase AssignVariables(this SpecificationBase entitySpecification,
        VariableAssignment variableAssignments)
        => entitySpecification.Map<ComparisonSpecification>(compSpec => (compSpec.Variable is null)
            ? compSpec
            : variableAssignments.IsAssigned(compSpec.Variable)
                ? ComparisonSpecification.WithObjectValue(compSpec.FieldName,
                    compSpec.ComparisonOperator,
                    variableAssignments.GetValueOf(compSpec.Variable))
                : compSpec);
}
