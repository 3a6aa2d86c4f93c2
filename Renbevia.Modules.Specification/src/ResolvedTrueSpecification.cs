/*
 * Resolved constant that always matches, shared through INSTANCE and printed as true.
 */
namespace Renbevia.Modules.Specification;

public sealed record ResolvedTrueSpecification : ResolvedSpecification
{
    public static readonly ResolvedTrueSpecification INSTANCE = new();

    public override string ToString()
    {
        return "true";
    }
}
