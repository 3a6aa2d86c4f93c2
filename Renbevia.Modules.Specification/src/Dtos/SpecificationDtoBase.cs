/*
 * Common JSON base for specification nodes, each with a numeric identifier.
 */
using Newtonsoft.Json;

namespace Renbevia.Modules.Specification.Dtos;

public abstract class SpecificationDtoBase {
    [JsonProperty("specificationId")]
    public int SpecificationId { get; set; }
}
