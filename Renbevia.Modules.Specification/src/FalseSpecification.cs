using LanguageExt;

namespace Renbevia.Modules.Specification;

/// <summary>
/// A specification that is always false.
/// </summary>
public class FalseSpecification : SpecificationBase
{
    /// <summary>
    /// The singleton instance of the <see cref="FalseSpecification" /> class.
    /// </summary>
    public static readonly FalseSpecification INSTANCE = new();

    /// <summary>
    /// Function to accept a visitor (Visit pattern)
    /// </summary>
    /// <param name="visitor">The visitor to accept.</param>
    /// <returns>task</returns>
    public override Task Accept(ISpecificationVisitor visitor)
    {
        return visitor.VisitFalseSpecification(this);
    }

    /// <summary>
    /// A leaf, so func is called once, with this node.
    /// </summary>
    public override TAccumulate Fold<TAccumulate>(TAccumulate acc, Func<TAccumulate, SpecificationBase, TAccumulate> func)
    {
        return func(acc, this);
    }

    /// <summary>
    /// Leaf: mapper runs only when this instance is a T. Otherwise the same instance is returned.
    /// </summary>
    public override SpecificationBase Map<T>(Func<T, SpecificationBase> mapper)
    {
        return this is T s ? mapper(s) : this;
    }

    public override Either<TErr, SpecificationBase> Map<T, TErr>(Func<T, Either<TErr, SpecificationBase>> mapper)
    {
        return this is T s ? mapper(s) : this;
    }

    public override string ToString()
    {
        return "false";
    }
}
