/*
 * Visitor over four specification kinds, extending the shared IVisitor, with one asynchronous
 * visit method each for boolean, comparison, false and true specifications.
 */
using Renbevia.Shared;
using System.Threading.Tasks;

namespace Renbevia.Modules.Specification
{
    public interface ISpecificationVisitor : IVisitor
    {
        Task VisitBooleanSpecification(BooleanSpecification booleanSpecification);
        Task VisitComparisonSpecification(ComparisonSpecification comparisonSpecification);
        Task VisitFalseSpecification(FalseSpecification falseSpecification);
        Task VisitTrueSpecification(TrueSpecification trueSpecification);
    }
}
