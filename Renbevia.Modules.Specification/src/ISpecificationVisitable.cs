namespace Renbevia.Modules.Specification;

/// <summary>
/// A specification node that dispatches itself to the matching method of a visitor.
/// </summary>
public interface ISpecificationVisitable
{
    Task Accept(ISpecificationVisitor visitor);
}
