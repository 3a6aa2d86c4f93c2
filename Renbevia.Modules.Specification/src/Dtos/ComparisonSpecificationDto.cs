/*
 * JSON shape of one comparison between a field and either a literal value or a named variable,
 * with the operator written as its enum name.
 */
namespace Renbevia.Modules.Specification.Dtos;

using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

public class ComparisonSpecificationDto : SpecificationDtoBase {
    [JsonProperty("comparisonOperator")]
    [JsonConverter(typeof(StringEnumConverter))]
    public EComparisonOperators ComparisonOperator { get; set; }

    [JsonProperty("value")]
    public string Value { get; set; }

    [JsonProperty("fieldName")]
    public string FieldName { get; set; }
    
    [JsonProperty("variable")]
    public string Variable { get; set; }
}
