/*
 * Extension helpers for Err values: they prefix paths recursively, add errors by code to a builder
 * or list, fold many errors into one through Append, and convert error codes between enums by
 * member name.
 */
using LanguageExt;

#pragma warning disable CS8714

namespace Renbevia.Shared.Validation;

public static class ErrHelpers
{
  /// <summary>
  /// Example: prefix ["items", 2] on an error whose path is ["name"] gives ["items", 2, "name"];
  /// every inner error receives the same prefix, recursively.
  /// </summary>
  public static E WithPathPrefix<E>(this E error, object[] path) where E : Err =>
    (E)((Err)error
    with
    {
      Path = [ ..path, ..error.Path ],
      InnerErrors = error.InnerErrors.Select(x => x.WithPathPrefix(path))
    });

  public static void Add<T>(
    this ErrBuilder<Err<T>> builder,
    T code,
    string message,
    object[] path,
    Option<Dictionary<string, object>> context = default
  )
    where T : Enum =>
    builder.Add(Err.Create(code, message, path, context));

  public static void Add<T>(
    this ICollection<Err<T>> list,
    T code,
    string message,
    object[] path,
    Option<Dictionary<string, object>> context = default
  )
    where T : Enum =>
    list.Add(Err.Create(code, message, path, context));

  public static E Fold<E>(this IEnumerable<E> list, E initial)
    where E : Err =>
    list.Aggregate(initial, static (current, err) => (current.Append(err) as E)!);

  /// <summary>
  /// An empty sequence returns null and a single item comes back as is. Otherwise the items are
  /// appended from left to right, so [a, b, c] becomes a.Append(b).Append(c).
  /// </summary>
  public static E? FoldOrNull<E>(this IEnumerable<E> list)
    where E : Err
  {
    using var enumerator = list.GetEnumerator();
    if (!enumerator.MoveNext()) return null;
    var item = enumerator.Current;
    while (enumerator.MoveNext()) item = item.Append(enumerator.Current) as E;
    return item;
  }

  /// <summary>
  /// Matches names ignoring case, so a member ValidationFailed maps to any TResult member spelled
  /// validationfailed; when no member matches it throws ArgumentException.
  /// </summary>
  public static TResult MapCodeByName<TCode, TResult>(TCode value)
    where TCode : Enum
    where TResult : struct, Enum =>
    Enum.TryParse<TResult>(value.ToString(), true, out var result)
      ? result
      : throw new ArgumentException($"Cannot convert from {typeof(TCode)} error code '{value}' to {typeof(TResult)}.");

  public static Err<TResult> MapCodeByName<TCode, TResult>(this Err<TCode> error)
    where TCode : Enum
    where TResult : struct, Enum =>
    Err.Create(MapCodeByName<TCode, TResult>(error.ErrorCode), error.Message, error.Path, error.Context)
    with
    {
      // Inner errors are converted recursively by the same name mapping.
      InnerErrors = error.InnerErrors.Select<Err>(inner => MapCodeByName<TCode, TResult>((inner as Err<TCode>)!))
    };
}
