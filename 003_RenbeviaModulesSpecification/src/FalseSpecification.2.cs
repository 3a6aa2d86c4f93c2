using LanguageExt;
using LanguageExt.Traits;

namespace Renbevia.Modules.Specification;

/// <summary>
/// Always-false leaf; use the shared INSTANCE, since the simplifier recognizes it by type.
/// </summary>
public class FalseSpecification : SpecificationBase
{
    public static readonly FalseSpecification INSTANCE = new FalseSpecification();

    public override Task Accept(ISpecificationVisitor visitor)
    {
        return visitor.VisitFalseSpecification(this);
    }

    public override TAccumulate Fold<TAccumulate>(TAccumulate acc, Func<TAccumulate, SpecificationBase, TAccumulate> func)
    {
        return func(acc, this);
    }

    /// <summary>
    /// Leaf nodes have no children, so the mapper is applied to this node alone, if it is of type
    /// T.
    /// </summary>
    public override SpecificationBase Map<T>(Func<T, SpecificationBase> mapper)
    {
        if (this is T thisAsT)
        {
            return mapper(thisAsT);
        }

        return this;
    }

    public override Either<TErr, SpecificationBase> Map<T, TErr>(Func<T, Either<TErr, SpecificationBase>> mapper)
    {
        if (this is T thisAsT)
        {
            return mapper(thisAsT);
        }

        return this;
    }

    public override string ToString()
    {
        return "false";
    }
}
