using System.ComponentModel.DataAnnotations.Schema;
using LanguageExt;
using LanguageExt.Traits;

namespace Renbevia.Modules.Specification;

/// <summary>
/// Binary node joining two sub-specifications with AND or OR; the Id properties hold the stored
/// keys of the two children.
/// </summary>
public class BooleanSpecification : SpecificationBase
{
    public BooleanSpecification()
    {
    }

    public BooleanSpecification(SpecificationBase leftSpecification, SpecificationBase rightSpecification,
        EBooleanOperators specOperator)
    {
        SpecOperator = specOperator;
        LeftSpecification = leftSpecification;
        RightSpecification = rightSpecification;
    }

    public EBooleanOperators SpecOperator { get; set; }

    [ForeignKey("LeftSpecification")] public int LeftSpecificationId { get; set; }

    public SpecificationBase LeftSpecification { get; set; }

    [ForeignKey("RightSpecification")] public int RightSpecificationId { get; set; }

    public SpecificationBase RightSpecification { get; set; }

    public override Task Accept(ISpecificationVisitor visitor)
    {
        return visitor.VisitBooleanSpecification(this);
    }

    /// <summary>
    /// Pre-order walk: this node is folded before its left subtree, and the left before the right.
    /// </summary>
    public override TAccumulate Fold<TAccumulate>(TAccumulate acc,
        Func<TAccumulate, SpecificationBase, TAccumulate> func)
    {
        acc = func(acc, this);
        acc = LeftSpecification.Fold(acc, func);
        acc = RightSpecification.Fold(acc, func);
        return acc;
    }

    /// <summary>
    /// Bottom-up rewrite: both children are mapped first, then the rebuilt node is offered to the
    /// mapper, so a mapper matching BooleanSpecification sees already-mapped children.
    /// </summary>
    public override SpecificationBase Map<T>(Func<T, SpecificationBase> mapper)
    {
        var newLeftSpec = LeftSpecification.Map(mapper);
        var newRightSpec = RightSpecification.Map(mapper);
        // A new node is always built, so the original tree is never modified.
        var newSpec = new BooleanSpecification(newLeftSpec, newRightSpec, SpecOperator);
        if (newSpec is T)
        {
            return mapper(newSpec as T);
        }

        return newSpec;
    }

    /// <summary>
    /// Same bottom-up order as the plain Map; the first Left error short-circuits and the right
    /// side is not mapped.
    /// </summary>
    public override Either<TErr, SpecificationBase> Map<T, TErr>(Func<T, Either<TErr, SpecificationBase>> mapper)
    {
        return LeftSpecification
            .Map(mapper)
            .SelectMany(l => RightSpecification.Map(mapper), (l, r) => new BooleanSpecification(l, r, SpecOperator))
            .Bind(s => s is T ? mapper(s as T) : (SpecificationBase)s);
    }

    public override string ToString()
    {
        // Null children print as empty, e.g. "( AND (x EQ 1))".
        return "(" + LeftSpecification?.ToString() + " " + SpecOperator.ToString() + " " + RightSpecification?.ToString() + ")";
    }
}
