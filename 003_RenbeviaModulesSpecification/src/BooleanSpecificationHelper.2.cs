namespace Renbevia.Modules.Specification;

public static class BooleanSpecificationHelper
{
    /// <summary>
    /// A null left operand returns the right unchanged, so folding from a null seed needs no
    /// special case.
    /// </summary>
    public static SpecificationBase And(this SpecificationBase left, SpecificationBase right)
    {
        // This in general leads to a less straightforward query with a left tree of *and*s compared to a right-associated
        // binary tree of *and*s, but in the cases of AndAll(), it greately increases readability of the resulting query.
        if (left == null)
        {
            return right;
        }
        return new BooleanSpecification(left, right, EBooleanOperators.AND);
    }

    /// <summary>
    /// Builds a left-nested chain: a.AndAll([b, c]) gives ((a AND b) AND c).
    /// </summary>
    public static SpecificationBase AndAll(this SpecificationBase left, params IEnumerable<SpecificationBase>[] specifications)
    {
        var flatSpecifications = specifications.SelectMany(x => x).ToList();
        if (flatSpecifications.Any())
        {
            // Recursion depth grows with the number of specifications.
            return new BooleanSpecification(left, flatSpecifications[0], EBooleanOperators.AND)
                .AndAll(flatSpecifications.Skip(1).ToList());
        }
        return left;
    }

    public static SpecificationBase AndAll(this IEnumerable<SpecificationBase> specifications)
    {
        var specList = specifications.ToList();
        if (specList.Any())
        {
            return specList.First().AndAll(specList.Skip(1).ToList());
        }
        return TrueSpecification.INSTANCE; // *and* empty is true
    }

    public static SpecificationBase Or(this SpecificationBase left, SpecificationBase right)
    {
        return new BooleanSpecification(left, right, EBooleanOperators.OR);
    }

    /// <summary>
    /// Left-nested like AndAll: [a, b, c] gives ((a OR b) OR c).
    /// </summary>
    public static SpecificationBase OrAll(this IEnumerable<SpecificationBase> specifications)
    {
        var specList = specifications.ToList();
        if (specList.Any())
        {
            var ret = specList[0];
            for (var i = 1; i < specList.Count; i++)
            {
                ret = ret.Or(specList[i]);
            }

            return ret;
        }
        return TrueSpecification.INSTANCE; // *or* empty is true
    }
}
