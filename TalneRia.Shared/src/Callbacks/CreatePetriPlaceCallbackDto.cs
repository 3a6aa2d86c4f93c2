/*
 * Callback creation record holding a net name and a place name.
 */
namespace TalneRia.Shared.Callbacks;

public record CreatePetriPlaceCallbackDto(string NetName, string PlaceName) : CreateCallbackDtoBase;
