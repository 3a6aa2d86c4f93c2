#nullable enable

namespace TalneRia.Shared.FileManagement
{
    /// <summary>
    /// Every member is required, so an initializer that leaves one out does not compile.
    /// </summary>
    public class ManageFileListEntry
    {
        public required string Name { get; init; }
        public required string Type { get; init; }
        public required long Size { get; init; }
        public required long CreatedDate { get; init; }
        public required long LastEditedDate { get; init; }
    }
}
