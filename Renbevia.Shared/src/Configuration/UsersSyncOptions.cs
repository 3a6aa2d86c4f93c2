/*
 * Pairs the settings that users are read from with the settings they are written to.
 */
namespace Renbevia.Shared.Configuration;

public class UsersSyncOptions
{
    public UsersReadOptions ReadFrom { get; set; }

    public UsersWriteOptions WriteTo { get; set; }
}
