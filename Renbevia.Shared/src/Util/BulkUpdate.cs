/*
 * Groups optional, possibly null arrays of items to create, update and delete.
 */
namespace Renbevia.Shared.Util;

public record BulkUpdate<TCreate, TUpdate, TDelete> {
  public TCreate[]? Create { get; init; }
  public TUpdate[]? Update { get; init; }
  public TDelete[]? Delete { get; init; }
}
