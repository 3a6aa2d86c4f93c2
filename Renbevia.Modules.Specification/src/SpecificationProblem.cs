/*
 * Wraps a list of SpecificationWithSource entries that is set once at initialization.
 */
namespace Renbevia.Modules.Specification;

public class SpecificationProblem
{
    public List<SpecificationWithSource> Sources { get; init; }
}
