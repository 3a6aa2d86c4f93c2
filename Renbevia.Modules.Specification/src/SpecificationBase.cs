using System.ComponentModel.DataAnnotations;
using LanguageExt;

namespace Renbevia.Modules.Specification;

/// <summary>
/// Base specification. Tree node in an immutable specification.
/// Specification are used as query object in Renbevia, including by SubscriptionBoxes.
/// </summary>
public abstract partial class SpecificationBase : ISpecificationVisitable
{
    /**
     * This is required in some cases for discriminating ICriterion.
     */
    public string DiscriminatorValue => GetType().Name;
    
    /// <summary>
    /// Marked [Key] for data-annotation consumers; settable so a store can assign it.
    /// </summary>
    [Key]
    public int SpecificationId { get; set; }
    
    /// <summary>
    /// Generalized fold operator for associative compositions of Criterion, Fold every specification not TRUE
    /// if the underlying criterion are associative.
    /// contn must be associative
    /// </summary>
    public abstract TAccumulate Fold<TAccumulate>(TAccumulate acc, Func<TAccumulate, SpecificationBase, TAccumulate> func);
    
    /// <summary>
    /// Generalized fold operator for associative compositions of Criterion, Fold every specification not TRUE
    /// if the underlying criterion are associative.
    /// contn must be associative
    /// </summary>
    public TResult Fold<TAccumulate, TResult>(TAccumulate seed, Func<TAccumulate, SpecificationBase, TAccumulate> func, Func<TAccumulate, TResult> resultSelector) =>
        resultSelector(Fold(seed, func));

    /// <summary>
    /// Returns a new tree. ScopedTo and AssignVariables use it to rewrite each
    /// ComparisonSpecification.
    /// </summary>
    public abstract SpecificationBase Map<T>(Func<T, SpecificationBase> mapper) where T : SpecificationBase;

    /// <summary>
    /// Specialized <see cref="SpecificationBase.Map{T}"/> method that allows for A) exiting early due to an error, and
    /// B) Returning a Specification tree typed at the overall <see cref="SpecificationBase"/> type. Said type widening
    /// is necessary so that we can allow people to compose their mapper methods with <see cref="Maps"/>.
    /// </summary>
    /// <param name="mapper">Maps the mapped-over specification to a new specification</param>
    /// <typeparam name="T">The type of specifications to map over</typeparam>
    /// <typeparam name="TErr">The type of errors that can be produced by the mapper function</typeparam>
    public abstract Either<TErr, SpecificationBase> Map<T, TErr>(Func<T, Either<TErr, SpecificationBase>> mapper)
        where T : SpecificationBase;

    /// <summary>
    /// Returns a Task so visitors can await per node.
    /// </summary>
    public abstract Task Accept(ISpecificationVisitor visitor);
}
