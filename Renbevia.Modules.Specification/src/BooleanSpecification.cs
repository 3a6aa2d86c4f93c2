/*
 * Represents a node that joins two child specifications with an EBooleanOperators value, and
 * implements the tree traversals for that node. Fold visits the node before its left and then its
 * right subtree. Both Map overloads rebuild the children first and only then offer the rebuilt
 * node to the mapper, so a mapper always sees children that are already mapped.
 */
using System.ComponentModel.DataAnnotations.Schema;
using LanguageExt;
using Newtonsoft.Json;
using Renbevia.Modules.Specification.Dtos;

namespace Renbevia.Modules.Specification;

/// <summary>
/// A specification that combines two other specifications using a boolean operator.
/// </summary>
public class BooleanSpecification : SpecificationBase
{
    public BooleanSpecification()
    {
    }


    public BooleanSpecification(SpecificationBase leftSpecification,
        SpecificationBase rightSpecification, EBooleanOperators specOperator)
    {
        SpecOperator = specOperator;
        LeftSpecification = leftSpecification;
        RightSpecification = rightSpecification;
    }


    public EBooleanOperators SpecOperator { get; set; }

    /// <summary>
    /// Key columns for the two child references; the constructors set only the navigation
    /// properties, not these ids.
    /// </summary>
    [ForeignKey("LeftSpecification")] public int LeftSpecificationId { get; set; }

    [JsonConverter(typeof(SpecificationJsonConverter))]
    public SpecificationBase LeftSpecification { get; set; }

    [ForeignKey("RightSpecification")] public int RightSpecificationId { get; set; }

    [JsonConverter(typeof(SpecificationJsonConverter))]
    public SpecificationBase RightSpecification { get; set; }

    /// <summary>
    /// Function to accept a visitor (Visit pattern)
    /// </summary>
    /// <param name="visitor">The visitor to accept.</param>
    /// <returns>task</returns>
    public override Task Accept(ISpecificationVisitor visitor)
    {
        return visitor.VisitBooleanSpecification(this);
    }

    /// <summary>
    /// Pre-order walk: for (a AND b), func sees this node, then a, then b, and the accumulator is
    /// threaded through each call.
    /// </summary>
    public override TAccumulate Fold<TAccumulate>(TAccumulate acc, Func<TAccumulate, SpecificationBase, TAccumulate> func)
    {
        acc = func(acc, this);
        acc = LeftSpecification.Fold(acc, func);
        acc = RightSpecification.Fold(acc, func);
        return acc;
    }


    public override SpecificationBase Map<T>(Func<T, SpecificationBase> mapper)
    {
        var newLeft = LeftSpecification.Map(mapper);
        var newRight = RightSpecification.Map(mapper);
        var newSelf = new BooleanSpecification(newLeft, newRight, SpecOperator);
        // A new node is built even when neither child changed, and it reaches mapper only if it is
        // a T.
        return newSelf is T s ? mapper(s) : newSelf;
    }

    public override Either<TErr, SpecificationBase> Map<T, TErr>(Func<T, Either<TErr, SpecificationBase>> mapper)
    {
        // SelectMany stops at the first error: if the left child yields one, the right child is
        // never mapped.
        var result = LeftSpecification.Map<T, TErr>(mapper)
            .SelectMany(
                l => RightSpecification.Map<T, TErr>(mapper),
                (l, r) => new BooleanSpecification(l, r, SpecOperator)
            );

        return result.Bind(s => s is T spec ? mapper(spec) : s);
    }

    public override string ToString()
    {
        return $"({LeftSpecification?.ToString()} {SpecOperator.ToString()} {RightSpecification?.ToString()})";
    }
}
