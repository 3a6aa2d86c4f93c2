namespace Renbevia.Modules.Specification;

/// <summary>
/// Name of an input together with the first candidate found for it.
/// </summary>
public class SpecificationOutput
{
    public string InputName { get; init; }
    public object FirstCandidate { get; internal init; }
}
