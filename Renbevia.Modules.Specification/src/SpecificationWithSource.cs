/*
 * Pairs a named specification with the source that evaluates it.
 */
namespace Renbevia.Modules.Specification;

public class SpecificationWithSource {
    public string InputName { get; set; }
    public SpecificationBase Specification { get; set; }
    public ISpecificationSource Source { get; set; }
}
