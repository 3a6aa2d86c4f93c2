/*
 * Transfer object read and written under the TrueSpecification tag, adding no members.
 */
namespace Renbevia.Modules.Specification.Dtos
{
    public class TrueSpecificationDto : SpecificationDtoBase
    {
    }
}
