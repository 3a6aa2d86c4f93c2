/*
 * Bundles a solved flag with variable assignments and a list of outputs.
 */
namespace Renbevia.Modules.Specification;

public class SpecificationSolution
{
    public bool Solved { get; set; }
    
    public VariableAssignment VariableAssignments { get; set; }
    
    public List<SpecificationOutput> Outputs { get; set; }
}
