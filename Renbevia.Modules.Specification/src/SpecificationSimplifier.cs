/*
 * Removes True and False operands from a boolean node using AND(True, x)=x, AND(False, x)=False,
 * OR(True, x)=True and OR(False, x)=x. Only the node passed in and the kept operand are examined.
 * A boolean node whose direct children are neither True nor False is returned as it is, without
 * looking deeper.
 */
namespace Renbevia.Modules.Specification;

public static class SpecificationSimplifier
{
    public static SpecificationBase Simplify(this SpecificationBase spec)
    {
        if (spec is BooleanSpecification boolSpec)
        {
            switch (boolSpec.SpecOperator)
            {
                // The tests run in order, so AND(True, False) takes the first branch and
                // simplifies False to False, and AND(x, False) reaches the fourth test and gives
                // False.
                case EBooleanOperators.AND:
                    if (boolSpec.LeftSpecification is TrueSpecification)
                    {
                        return boolSpec.RightSpecification.Simplify();
                    } else if (boolSpec.RightSpecification is TrueSpecification)
                    {
                        return boolSpec.LeftSpecification.Simplify();
                    } else if (boolSpec.LeftSpecification is FalseSpecification)
                    {
                        return FalseSpecification.INSTANCE;
                    } else if (boolSpec.RightSpecification is FalseSpecification)
                    {
                        return FalseSpecification.INSTANCE;
                    }

                    break;
                case EBooleanOperators.OR:
                    if (boolSpec.LeftSpecification is TrueSpecification)
                    {
                       return TrueSpecification.INSTANCE; 
                    } else if (boolSpec.RightSpecification is TrueSpecification)
                    {
                        return TrueSpecification.INSTANCE;
                    } else if (boolSpec.LeftSpecification is FalseSpecification)
                    {
                        return boolSpec.RightSpecification.Simplify();
                    } else if (boolSpec.RightSpecification is FalseSpecification)
                    {
                        return boolSpec.LeftSpecification.Simplify();
                    }
                    break;
            }
        }

        return spec;
    }
}
