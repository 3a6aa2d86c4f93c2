/*
 * Builds and simplifies resolved specification trees. AndAll and OrAll fold lists into left-nested
 * binary nodes. Simplify rewrites a tree bottom-up, using the constants true and false as
 * identities and absorbing elements.
 */
using Newtonsoft.Json.Linq;

namespace Renbevia.Modules.Specification;

public static class ResolvedSpecificationHelper
{
    public static ResolvedSpecification And(this ResolvedSpecification left, ResolvedSpecification right)
    {
        return new ResolvedBooleanSpecification(left, right, EBooleanOperators.AND);
    }

    public static ResolvedSpecification Or(this ResolvedSpecification left,
        ResolvedSpecification right)
    {
        return new ResolvedBooleanSpecification(left, right, EBooleanOperators.OR);
    }

    public static ResolvedSpecification AndAll(this IEnumerable<ResolvedSpecification> specifications)
    {
        var all = specifications.ToList();
        // Aggregate nests leftwards, so [a, b, c] gives ((a AND b) AND c); an empty list gives
        // true, the identity for AND.
        return all.Count != 0 ? all.Aggregate(And) : ResolvedTrueSpecification.INSTANCE;
    }

    public static ResolvedSpecification OrAll(this IEnumerable<ResolvedSpecification> specifications)
    {
        var all = specifications.ToList();
        // An empty list gives false, the identity for OR.
        return all.Count != 0 ? all.Aggregate(Or) : ResolvedFalseSpecification.INSTANCE;
    }

    public static ResolvedSpecification Simplify(this ResolvedSpecification specification)
    {
        switch (specification)
        {
            case ResolvedBooleanSpecification s:
            {
                // Children are simplified first, so constants produced deep in the tree propagate
                // upward; for example, ((x AND true) OR false) becomes x.
                var l = s.Left.Simplify();
                var r = s.Right.Simplify();

                return s.Op switch
                {
                    EBooleanOperators.AND when (l is ResolvedFalseSpecification ||
                                                r is ResolvedFalseSpecification) => ResolvedFalseSpecification.INSTANCE,
                    EBooleanOperators.AND when (l is ResolvedTrueSpecification) => r,
                    EBooleanOperators.AND when (r is ResolvedTrueSpecification) => l,
                    EBooleanOperators.OR when (l is ResolvedTrueSpecification ||
                                               r is ResolvedTrueSpecification) => ResolvedTrueSpecification.INSTANCE,
                    EBooleanOperators.OR when (l is ResolvedFalseSpecification) => r,
                    EBooleanOperators.OR when (r is ResolvedFalseSpecification) => l,
                    _ => new ResolvedBooleanSpecification(l, r, s.Op)
                };
            }
            // IN over an empty array can match nothing and NIN over one excludes nothing, so they
            // become false and true, which the boolean rules above can then absorb.
            case ResolvedComparisonSpecification
                {
                    Op: EComparisonOperators.IN, Value: JArray { Count: 0 }
                }:
                return ResolvedFalseSpecification.INSTANCE;
            case ResolvedComparisonSpecification
                {
                    Op: EComparisonOperators.NIN, Value: JArray { Count: 0 }
                }:
                return ResolvedTrueSpecification.INSTANCE;
            // Constants and other comparisons are already in their simplest form.
            default:
                return specification;
        }
    }
}
