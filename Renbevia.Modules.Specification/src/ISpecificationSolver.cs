/*
 * Contract that asynchronously turns a SpecificationProblem into a SpecificationSolution.
 */
using System.Threading.Tasks;

namespace Renbevia.Modules.Specification
{
    public interface ISpecificationSolver
    {
        Task<SpecificationSolution> Solve(SpecificationProblem inputs);
    }
}
