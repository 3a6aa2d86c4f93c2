/*
 * Empty record that the two callback creation records derive from.
 */
namespace TalneRia.Shared.Callbacks;

public record CreateCallbackDtoBase;
