/*
 * Operation flags and error codes used by the file operation validator.
 */
namespace TalneRia.Shared.FileManagement;

/// <summary>
/// Each member is a distinct power of two, so operations combine with bitwise OR.
/// </summary>
[Flags]
public enum ManageFileOperation
{
    Read = 1,
    Create = 2,
    Write = 4,
    Append = 8,
    Delete = 16,
    List = 32,
    Move = 64,
    Copy = 128,
}

public enum ManageFileValidationError
{
    InvalidPath,
    MissingData,
    ConflictingData,
    InvalidOperations,
    InvalidNewPath,
    InvalidGrepPattern,
    InvalidLineRange,
}
