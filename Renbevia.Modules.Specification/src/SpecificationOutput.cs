/*
 * Names an input and its first candidate, which only this assembly can set.
 */
namespace Renbevia.Modules.Specification;

public class SpecificationOutput
{
    public string InputName { get; init; }
    public object? FirstCandidate { get; internal init; }
}
