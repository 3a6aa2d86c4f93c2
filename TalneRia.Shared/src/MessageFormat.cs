/*
 * Two-valued message format enum; String is the default value 0.
 */
namespace TalneRia.Shared;

public enum MessageFormat
{
    String,
    Json,
}
