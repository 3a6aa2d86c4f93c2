/*
 * Pairs a page of entities with the continuation token for the next page; Map, Filter and OfType
 * reshape the entities lazily and carry the token over unchanged.
 */
using System.Collections;

namespace Renbevia.Shared;

public record QueryResult<T>(string Continuation, IEnumerable<T> Entities)
{
  public QueryResult<U> Map<U>(Func<T, U> mapper)
    => new(Continuation, Entities.Select(mapper));

  public QueryResult<T> Filter(Func<T, bool> predicate)
    => new(Continuation, Entities.Where(predicate));

  public QueryResult<U> OfType<U>()
    => new(Continuation, Entities.OfType<U>());
}
