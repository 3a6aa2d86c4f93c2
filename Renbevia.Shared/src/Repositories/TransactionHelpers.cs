using LanguageExt;
using Microsoft.EntityFrameworkCore.Storage;
using Renbevia.Shared.Validation;

namespace Renbevia.Shared.Repositories;


/// <summary>
/// Helper methods to simplify db transactions.
/// </summary>
public static class TransactionHelpers
{
    /// <summary>
    /// Commit transaction only if there is no error in task execution.
    /// </summary>
    public static async Task CommitOnSuccess(this IDbContextTransaction transaction, Task task)
    {
        // The transaction is disposed on both paths; a rollback then happens through disposal
        // only.
        try
        {
            await task;
            // Commit happens only after the task finished without throwing.
            transaction.Commit();
            transaction.Dispose();
        }
        catch (Exception)
        {
            transaction.Dispose();
            // The exception is rethrown after disposal, so callers still see the failure.
            throw;
        }
    }

    /// <summary>
    /// Commit transaction only if there is no error in task execution.
    /// </summary>
    public static async Task<TResult> CommitOnSuccess<TResult>(this IDbContextTransaction transaction, Task<TResult> task)
    {
        try
        {
            var result = await task;
            transaction.Commit();
            transaction.Dispose();
            return result;
        }
        catch (Exception)
        {
            transaction.Dispose();
            throw;
        }
    }

    /// <summary>
    /// Commit transaction only if there is success, otherwise dispose transaction without commit.
    /// </summary>
    public static EitherAsync<L, R> CommitOnSuccess<L, R>(
        this IDbContextTransaction transaction,
        EitherAsync<L, R> eitherAsync)
    {
        // Match awaits the async Either, so the commit happens only after the whole computation
        // resolves.
        return eitherAsync.Match(
            r =>
            {
                transaction.Commit();
                transaction.Dispose();
                return Either<L, R>.Right(r);
            },
            l =>
            {
                // A Left result disposes without committing, so its changes are discarded.
                transaction.Dispose();
                return Either<L, R>.Left(l);
            },
            () =>
            {
                // The Bottom state disposes without a commit and is passed on unchanged.
                transaction.Dispose();
                return Either<L, R>.Bottom;
            }).ToAsync();
    }

    /// <summary>
    /// Commit transaction only if there is success, otherwise dispose transaction without commit.
    /// </summary>
    public static Either<L, R> CommitOnSuccess<L, R>(
        this IDbContextTransaction transaction,
        Either<L, R> either)
    {
        return either.Match(
            r =>
            {
                // Committed only on Right, and disposed right after, so the transaction must not
                // be used again after this call.
                transaction.Commit();
                transaction.Dispose();
                return Either<L, R>.Right(r);
            },
            l =>
            {
                transaction.Dispose();
                return Either<L, R>.Left(l);
            },
            () =>
            {
                transaction.Dispose();
                return Either<L, R>.Bottom;
            });
    }

    /// <summary>
    /// Create Dorlalor DB transaction.
    /// </summary>
    /// <param name="dbContext">Database context.</param>
    /// <typeparam name="T">Error enum.</typeparam>
    /// <returns>DB transaction.</returns>
    public static DorlalorDbTransaction<Err<T>> BeginDorlalorTransaction<T>(this IDorlalorDbContext dbContext)
        where T : Enum
    {
        // Nests as a savepoint when the context already has an open transaction.
        return new DorlalorDbTransaction<Err<T>>(dbContext);
    }
}
