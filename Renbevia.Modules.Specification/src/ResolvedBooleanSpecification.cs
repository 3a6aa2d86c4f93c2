/*
 * Immutable binary node that joins two resolved specifications with an operator; it prints as
 * (left operator right).
 */
using Newtonsoft.Json.Linq;

namespace Renbevia.Modules.Specification;

public sealed record ResolvedBooleanSpecification(
    ResolvedSpecification Left,
    ResolvedSpecification Right,
    EBooleanOperators Op)
    : ResolvedSpecification
{
    public override string ToString()
    {
        return $"({Left?.ToString()} {Op.ToString()} {Right?.ToString()})";
    }
}
