/*
 * Adds LanguageExt helpers that turn a Right value into a Left when a predicate fails, and that
 * rewrite the Path of an error and of its direct inner errors. Validate binds over the Right, so
 * an existing Left passes through unchanged and the predicate is never called on it. MapErrorPath
 * only maps the Left side, so a Right value is returned as is. The map function receives each
 * error itself, so a new path can be built from the old one.
 */
using LanguageExt;
using Renbevia.Shared.Validation;

namespace Renbevia.Shared;

public static class LanguageExtExtensions
{
    /// <summary>
    /// The Left is built from the value that failed the predicate; the cast lifts a passing value
    /// back into a Right.
    /// </summary>
    public static EitherAsync<L, R> Validate<L, R>(
        this EitherAsync<L, R> either,
        Func<R, bool> predicate,
        Func<R, L> left) =>
        either.Bind(
            value => predicate(value)
                ? (EitherAsync<L, R>)value
                : left(value));

    /// <summary>
    /// Same check, but every failing value yields the same fixed Left.
    /// </summary>
    public static EitherAsync<L, R> Validate<L, R>(this EitherAsync<L, R> either, Func<R, bool> predicate, L left) =>
        either.Bind(value => predicate(value) ? (EitherAsync<L, R>)value : left);

    public static Either<L, R> Validate<L, R>(this Either<L, R> either, Func<R, bool> predicate, L left) =>
        either.Bind(value => predicate(value) ? (Either<L, R>)value : left);

    /// <summary>
    /// Only one level is rewritten: the inner errors of inner errors keep their old Path.
    /// </summary>
    public static Either<Err, R> MapErrorPath<R>(
        this Either<Err, R> either,
        Func<Err, object[]> map) =>
        either.MapLeft(
            error => error with
            {
                Path = map(error),
                InnerErrors = error.InnerErrors.Map(innerError => innerError with { Path = map(innerError) })
            });

    public static EitherAsync<Err, R> MapErrorPath<R>(
        this EitherAsync<Err, R> either,
        Func<Err, object[]> map) =>
        either.MapLeft(
            error => error with
            {
                Path = map(error),
                InnerErrors = error.InnerErrors.Map(innerError => innerError with { Path = map(innerError) })
            });

    /// <summary>
    /// Same rewrite as above for errors typed with an enum code C.
    /// </summary>
    public static Either<Err<C>, R> MapErrorPath<C, R>(
        this Either<Err<C>, R> either,
        Func<Err, object[]> map)
        where C : Enum =>
        either.MapLeft(
            error => error with
            {
                Path = map(error),
                InnerErrors = error.InnerErrors.Map(innerError => innerError with { Path = map(innerError) })
            });

    public static EitherAsync<Err<C>, R> MapErrorPath<C, R>(
        this EitherAsync<Err<C>, R> either,
        Func<Err, object[]> map)
        where C : Enum =>
        either.MapLeft(
            error => error with
            {
                Path = map(error),
                InnerErrors = error.InnerErrors.Map(innerError => innerError with { Path = map(innerError) })
            });
}
