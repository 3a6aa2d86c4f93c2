/*
 * Redis connection settings; each string stays null until configuration binds it, despite the
 * non-nullable type.
 */
namespace Renbevia.Shared;

public class RedisOptions
{
  public string AccessKey { get; set; } = default!;
  public string Host { get; set; } = default!;
  public string KeyPrefix { get; set; } = default!;
}
