/*
 * A read-only view of the dictionary it is given, with no copy made; GetValueOf throws for a name
 * that was never assigned.
 */
namespace Renbevia.Modules.Specification;

public class VariableAssignment {
    private readonly Dictionary<string, object> assignments;

    public VariableAssignment(Dictionary<string, object> assignments) {
        this.assignments = assignments;
    }

    public object GetValueOf(string variableName) {
        return assignments[variableName];
    }

    public bool IsAssigned(string variableName) {
        return assignments.ContainsKey(variableName);
    }
}
