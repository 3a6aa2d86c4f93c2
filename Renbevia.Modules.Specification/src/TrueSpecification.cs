/*
 * A specification that always holds and has no children. Fold applies the function once, to the
 * node itself. Map calls the mapper only when the node is of the requested type and otherwise
 * returns the node unchanged. A visitor receives it through its true-specification method. The
 * solver puts it in place of comparisons on unbound variables.
 */
using LanguageExt;

namespace Renbevia.Modules.Specification;

public class TrueSpecification : SpecificationBase {
    public static readonly TrueSpecification INSTANCE = new();

    public override TAccumulate Fold<TAccumulate>(TAccumulate acc, Func<TAccumulate, SpecificationBase, TAccumulate> func) {
        return func(acc, this);
    }

    public override SpecificationBase Map<T>(Func<T, SpecificationBase> mapper) {
        switch (this) {
            case T t:
                return mapper(t);
            default:
                return this;
        }
    }

    public override Either<TErr, SpecificationBase> Map<T, TErr>(Func<T, Either<TErr, SpecificationBase>> mapper) {
        switch (this) {
            case T t:
                return mapper(t);
            default:
                return (SpecificationBase)this;
        }
    }

    public override string ToString() {
        return "true";
    }

    public override Task Accept(ISpecificationVisitor visitor)
    {
        return visitor.VisitTrueSpecification(this);
    }
}
