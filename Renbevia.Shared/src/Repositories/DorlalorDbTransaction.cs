using LanguageExt;
using LanguageExt.Common;
using Microsoft.EntityFrameworkCore.Storage;
using Renbevia.Shared.Validation;

namespace Renbevia.Shared.Repositories;

/// <summary>
/// Database transaction scope.
/// </summary>
/// <typeparam name="E">Error type.</typeparam>
public sealed class DorlalorDbTransaction<E> : ErrBuilder<E>, IDisposable, IAsyncDisposable
    where E : Err
{
    /// <summary>
    /// EF database transaction.
    /// </summary>
    public readonly IDbContextTransaction Transaction;

    /// <summary>
    /// Savepoint name (null if it's a regular transaction).
    /// </summary>
    private readonly string? _savepoint;

    /// <summary>
    /// True if transaction was committed.
    /// </summary>
    private bool _committed;

    /// <summary>
    /// Ctor.
    /// </summary>
    /// <param name="transaction">EF database transaction.</param>
    public DorlalorDbTransaction(IDbContextTransaction transaction)
    {
        Transaction = transaction;
        _savepoint = CreateSavepointName();
        // The savepoint is created at once, so Dispose without a commit undoes only the work done
        // after this point.
        transaction.CreateSavepoint(_savepoint);
    }

    /// <summary>
    /// Ctor.
    /// </summary>
    /// <param name="dbContext">Database context.</param>
    public DorlalorDbTransaction(IDorlalorDbContext dbContext)
    {
        // When a transaction is already open, this scope nests inside it with a savepoint and
        // leaves the final commit to the outer owner.
        if (dbContext.CurrentTransaction != null)
        {
            Transaction = dbContext.CurrentTransaction;
            _savepoint = CreateSavepointName();
            Transaction.CreateSavepoint(_savepoint);
        }
        else
        {
            Transaction = dbContext.BeginTransaction();
            // A null savepoint marks this scope as owning the transaction, so only it commits and
            // disposes it.
            _savepoint = null;
        }
    }

    /// <summary>
    /// Commit EF transaction and return first error if there is any.
    /// </summary>
    public E? Commit()
    {
        // Collected validation errors block the commit; the scope is then not marked committed, so
        // Dispose rolls back to the savepoint.
        var error = Errors.FoldOrNull();
        if (error != null)
        {
            return error;
        }

        // A nested scope only marks itself committed; its changes persist once the outer
        // transaction commits.
        if (_savepoint == null)
        {
            Transaction?.Commit();
        }
                
        _committed = true;
        return null;
    }

    /// <summary>
    /// Commit EF transaction and return value under success branch.
    /// </summary>
    public Either<E, R> CommitAndReturn<R>(R right)
    {
        var error = Errors.FoldOrNull();
        if (error != null)
        {
            return error;
        }

        if (_savepoint == null)
        {
            Transaction?.Commit();
        }
        
        _committed = true;
        return right;
    }

    /// <summary>
    /// Commit EF transaction and return first error if there is any.
    /// </summary>
    public async Task<E?> CommitAsync(CancellationToken cancellationToken = default)
    {
        var error = Errors.FoldOrNull();
        if (error != null)
        {
            return error;
        }

        if (_savepoint == null && Transaction != null)
        {
            await Transaction.CommitAsync(cancellationToken);
        }
        
        _committed = true;
        return null;
    }

    /// <summary>
    /// Commit EF transaction and return value under success branch.
    /// </summary>
    public async Task<Either<E, R>> CommitAndReturnAsync<R>(R right, CancellationToken cancellationToken = default)
    {
        var error = Errors.FoldOrNull();
        if (error != null)
        {
            return error;
        }

        if (_savepoint == null && Transaction != null)
        {
            await Transaction.CommitAsync(cancellationToken);
        }
        
        _committed = true;
        return right;
    }

    /// <inheritdoc />
    public void Dispose()
    {
        // A nested scope never disposes the shared transaction, because the outer scope still uses
        // it.
        if (_savepoint != null)
        {
            if (!_committed)
            {
                Transaction.RollbackToSavepoint(_savepoint);
                // Set so that a second Dispose does not roll back again.
                _committed = true;
            }
                
            return;
        }

        Transaction.Dispose();
    }

    /// <inheritdoc />
    public ValueTask DisposeAsync()
    {
        if (_savepoint != null)
        {
            if (!_committed)
            {
                Transaction.RollbackToSavepoint(_savepoint);
                _committed = true;
            }
               
            return ValueTask.CompletedTask;
        }
        
        return Transaction.DisposeAsync();
    }

    private static string CreateSavepointName()
    {
        // A GUID without dashes gives a unique savepoint name built only of letters and digits.
        return Guid.NewGuid().ToString().Replace("-", string.Empty);
    }
}
