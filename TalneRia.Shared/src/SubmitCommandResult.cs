/*
 * Enums for the submit response format and status; StatusOnly and Success are the defaults.
 */
namespace TalneRia.Shared;

public enum SubmitCommandResultResponseFormat
{
    StatusOnly,
    Full,
}

public enum SubmitCommandResultStatus
{
    Success,
    Forbidden,
}
