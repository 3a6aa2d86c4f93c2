using Renbevia.Shared;

namespace Renbevia.Modules.Specification;

public abstract partial class SpecificationBase : IVisitable<ISpecificationVisitor>
{
}
