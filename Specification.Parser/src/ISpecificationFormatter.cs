using Renbevia.Modules.Specification;

namespace Specification.SpecParser;

/// <summary>
/// Writes a specification tree, or a resolved one, back out as specification text.
/// </summary>
public interface ISpecificationFormatter
{
    Task<string> SpecificationToString(SpecificationBase spec);

    Task<string> SpecificationToString(ResolvedSpecification spec);
}
