/*
 * Resolved constant that never matches, shared through INSTANCE and printed as false.
 */
namespace Renbevia.Modules.Specification;

public sealed record ResolvedFalseSpecification : ResolvedSpecification
{

    public static readonly ResolvedFalseSpecification INSTANCE = new();

    public override string ToString()
    {
        return "false";
    }
}
