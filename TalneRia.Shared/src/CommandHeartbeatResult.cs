/*
 * Two-valued result enum; Success is the default value 0.
 */
namespace TalneRia.Shared;

public enum CommandHeartbeatResult
{
    Success,
    CommandNotActive,
}
