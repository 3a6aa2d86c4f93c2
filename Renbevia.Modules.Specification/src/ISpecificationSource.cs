/*
 * Asynchronous queries keyed by a specification: values picked by a string selector and returned
 * as JSON tokens, a count, and a single object.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Renbevia.Modules.Specification
{
    public interface ISpecificationSource
    {
        Task<List<JToken>> SelectValues(SpecificationBase spec, string selector);
        Task<int> CountValues(SpecificationBase spec);
        Task<object> FirstOrNull(SpecificationBase specification);
    }
}
