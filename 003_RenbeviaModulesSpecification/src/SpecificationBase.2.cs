using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using LanguageExt;
using LanguageExt.Traits;
using Renbevia.Shared;

namespace Renbevia.Modules.Specification;

/// <summary>
/// Root of the condition tree; subclasses define Fold, Map and visitor dispatch for their own
/// shape.
/// </summary>
public abstract class SpecificationBase : ISpecificationVisitable, IVisitable<ISpecificationVisitor>
{
    [Key]
    public int SpecificationId { get; set; }

    /// <summary>
    /// Concrete class name, used to tell node kinds apart when stored.
    /// </summary>
    public string DiscriminatorValue => GetType().Name;

    /// <summary>
    /// Fold followed by a final projection of the accumulator.
    /// </summary>
    public TResult Fold<TAccumulate, TResult>(TAccumulate seed, Func<TAccumulate, SpecificationBase, TAccumulate> func,
        Func<TAccumulate, TResult> resultSelector)
    {
        return resultSelector(Fold(seed, func));
    }

    public abstract SpecificationBase Map<T>(Func<T, SpecificationBase> mapper) where T : SpecificationBase;

    public abstract Either<TErr, SpecificationBase> Map<T, TErr>(Func<T, Either<TErr, SpecificationBase>> mapper) where T : SpecificationBase;

    public abstract TAccumulate Fold<TAccumulate>(TAccumulate acc,
        Func<TAccumulate, SpecificationBase, TAccumulate> func);

    public abstract Task Accept(ISpecificationVisitor visitor);
}
