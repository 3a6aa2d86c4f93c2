/*
 * Gathers errors of type E during a validation and folds them into one error at the end. The
 * TryGet overloads unwrap an Either: they return the right value, or record the left and return
 * default, so the caller can keep going and check Build afterwards. ForEachAsync awaits the items
 * one at a time and records each failure with its position.
 */
using LanguageExt;

#pragma warning disable CS8714

namespace Renbevia.Shared.Validation;

public class ErrBuilder<E>
  where E : Err
{
  public readonly List<E> Errors = new();

  public void Add(E error) => Errors.Add(error);

  public R TryGet<L, R>(Either<L, R> either, Func<L, E> errorMapper) =>
    either.MatchUnsafe(static (R value) => value,
      (L error) =>
      {
        Add(errorMapper(error));
        // For a reference R this is null, so callers must not use the value once an error was
        // recorded.
        return default!;
      });

  public R TryGet<L, R>(Either<L, R> either, object[] pathPrefix)
    where L : E =>
    either.MatchUnsafe(static (R value) => value,
      (L error) =>
      {
        Add(error.WithPathPrefix(pathPrefix));
        return default!;
      });

  public R TryGet<L, R>(Either<L, R> either)
    where L : E =>
    either.MatchUnsafe(static (R value) => value,
      (L error) =>
      {
        Add(error);
        return default!;
      });

  public async Task ForEachAsync<T, L, R>(IEnumerable<T> values, Func<T, Task<Either<L, R>>> action,
    Func<L, int, E> errorMapper)
    where L : Err
  {
    var index = 0;
    foreach (var value in values)
    {
      var result = await action(value);

      var err = result.MatchUnsafe<L?>(_ => null, err => err);
      // The index counts every item, not just failures, so an error on the third value is mapped
      // with index 2.
      if (err != null) Add(errorMapper(err, index));

      index++;
    }
  }

  public Task ForEachAsync<T, R>(object[] path, IEnumerable<T> values, Func<T, Task<Either<E, R>>> action) =>
    ForEachAsync(values, action, (error, index) => error.WithPathPrefix([ ..path, index ]));

  /// <summary>
  /// Returns null when nothing was added, and a single error unchanged.
  /// </summary>
  public E Build() => Errors.FoldOrNull()!;
}
