/*
 * JSON node that carries nothing beyond its identifier.
 */
using Newtonsoft.Json;

namespace Renbevia.Modules.Specification.Dtos;

public class FalseSpecificationDto : SpecificationDtoBase { }
