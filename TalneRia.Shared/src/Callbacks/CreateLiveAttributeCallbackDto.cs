/*
 * Callback creation record holding an entity type, entity id and attribute name.
 */
namespace TalneRia.Shared.Callbacks;

public record CreateLiveAttributeCallbackDto(
    string EntityType,
    Guid EntityId,
    string AttributeName)
    : CreateCallbackDtoBase;
