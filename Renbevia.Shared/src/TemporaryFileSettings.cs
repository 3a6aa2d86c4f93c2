/*
 * Constants for temporary files: the container name, plus a fifteen-minute access-token lifetime
 * and retention period.
 */
namespace Renbevia.Shared;

public static class TemporaryFileSettings
{
  public const string CONTAINER_NAME = "temp-files";
  public static readonly TimeSpan AccessTokenExpiry  = TimeSpan.FromMinutes(15);
  public static readonly TimeSpan FileRetentionPeriod = TimeSpan.FromMinutes(15);
}
