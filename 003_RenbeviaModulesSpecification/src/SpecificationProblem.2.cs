namespace Renbevia.Modules.Specification;

/// <summary>
/// Set of specifications, each with its source.
/// </summary>
public class SpecificationProblem
{
    public List<SpecificationWithSource> Sources { get; init;}
}
