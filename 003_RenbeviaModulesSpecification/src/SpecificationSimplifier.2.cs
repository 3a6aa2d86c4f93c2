namespace Renbevia.Modules.Specification;

public static class SpecificationSimplifier
{
    /// <summary>
    /// Only the top node is reduced; nested nodes are simplified only when one side is the identity
    /// element, so deeper constants can remain.
    /// </summary>
    public static SpecificationBase Simplify(this SpecificationBase spec)
    {
        switch (spec)
        {
            case BooleanSpecification boolSpec:
                switch (boolSpec.SpecOperator)
                {
                    case EBooleanOperators.AND:
                        // true AND x is x.
                        if (boolSpec.LeftSpecification is TrueSpecification)
                        {
                            return boolSpec.RightSpecification.Simplify();
                        }
                        if (boolSpec.RightSpecification is TrueSpecification)
                        {
                            return boolSpec.LeftSpecification.Simplify();
                        }
                        // false AND x is false, but only once neither side is true.
                        if (boolSpec.LeftSpecification is FalseSpecification)
                        {
                            return FalseSpecification.INSTANCE;
                        }
                        if (boolSpec.RightSpecification is FalseSpecification)
                        {
                            return FalseSpecification.INSTANCE;
                        }
                        break;
                    case EBooleanOperators.OR:
                        // true absorbs OR regardless of the other side.
                        if (boolSpec.LeftSpecification is TrueSpecification) {
                            return TrueSpecification.INSTANCE;
                        }
                        if (boolSpec.RightSpecification is TrueSpecification) {
                            return TrueSpecification.INSTANCE;
                        }

                        // false OR x is x.
                        if (boolSpec.LeftSpecification is FalseSpecification)
                        {
                            return boolSpec.RightSpecification.Simplify();
                        }
                        if (boolSpec.RightSpecification is FalseSpecification)
                        {
                            return boolSpec.LeftSpecification.Simplify();
                        }
                        break;
                }
                break;
        }
        return spec;
    }
}
