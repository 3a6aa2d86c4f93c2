/*
 * JSON shape of a node that joins two nested specifications with an operator, which is written as
 * its enum name.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Renbevia.Modules.Specification.Dtos;

public class BooleanSpecificationDto : SpecificationDtoBase {
    [JsonProperty("specOperator")]
    [JsonConverter(typeof(StringEnumConverter))]
    public EBooleanOperators SpecOperator { get; set; }

    /// <summary>
    /// Both children are typed as the abstract base and go through SpecificationJsonConverter.
    /// </summary>
    [JsonProperty("leftSpecification")]
    [JsonConverter(typeof(SpecificationJsonConverter))]
    public SpecificationDtoBase LeftSpecification { get; set; }
    
    [JsonProperty("rightSpecification")]
    [JsonConverter(typeof(SpecificationJsonConverter))]
    public SpecificationDtoBase RightSpecification { get; set; }
}
