/*
 * Holds one shared integer constant, InlineThreshold, set to 1024.
 */
namespace TalneRia.Shared.FileManagement;

public static class ManageFileConstants
{
    public const int InlineThreshold = 1024;
}
