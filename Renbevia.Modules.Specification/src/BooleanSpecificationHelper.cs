namespace Renbevia.Modules.Specification;

public static class BooleanSpecificationHelper
{
    /// <summary>
    /// Combines the left specification with the right specification using the AND operator.
    /// If the left specification is null, the right specification is returned.
    /// </summary>
    /// <param name="left">The left specification.</param>
    /// <param name="right">The right specification.</param>
    /// <returns>The combined specification or right if left is null.</returns>
    public static SpecificationBase And(this SpecificationBase left, SpecificationBase right)
    {
        // A null left lets a chain start from nothing. Right is then returned as is, even when it
        // is null too.
        if (left is null)
        {
            return right;
        }
        
        return new BooleanSpecification(left, right, EBooleanOperators.AND);
    }

    /// <summary>
    /// Flattens all sequences and chains them onto left in order, nesting leftwards: left with [a,
    /// b] gives ((left AND a) AND b). Empty input returns left unchanged.
    /// </summary>
    public static SpecificationBase AndAll(this SpecificationBase left,
        params IEnumerable<SpecificationBase>[] specifications)
    {
        var all = specifications.SelectMany(x => x).ToList();

        if (all.Any())
        {
            return left.And(all[0])
                .AndAll([all.Skip(1).ToList()]);
        }

        return left;
    }

    /// <summary>
    /// An empty sequence gives TrueSpecification, the identity for AND.
    /// </summary>
    public static SpecificationBase AndAll(this IEnumerable<SpecificationBase> specifications)
    {
        var all = specifications.ToList();

        if (all.Any())
        {
            return all.First()
                .AndAll([all.Skip(1).ToList()]);
        }

        return TrueSpecification.INSTANCE;
    }


    public static SpecificationBase Or(this SpecificationBase left, SpecificationBase right)
    {
        return new BooleanSpecification(left, right, EBooleanOperators.OR);
    }

    /// <summary>
    /// Nests leftwards: [a, b, c] gives ((a OR b) OR c). An empty sequence gives
    /// FalseSpecification, the identity for OR.
    /// </summary>
    public static SpecificationBase OrAll(this IEnumerable<SpecificationBase> specifications)
    {
        var all = specifications.ToList();

        if (all.Any())
        {
            var result = all[0];
            for (var i = 1; i < all.Count; i++)
            {
                result = result.Or(all[i]);
            }

            return result;
        }

        return FalseSpecification.INSTANCE;
    }
}
