/*
 * Wraps a context and passes save and transaction calls to it, so repositories built on the same
 * context share its pending changes and transaction.
 */
using Microsoft.EntityFrameworkCore.Storage;
using Renbevia.Shared.Validation;

namespace Renbevia.Shared.Repositories;

/// <summary>
/// Base implementation of repository.
/// </summary>
public abstract class BaseRepository<TContext> : IBaseRepository
    where TContext : IDorlalorDbContext
{
    /// <summary>
    /// Database context.
    /// </summary>
    protected TContext DbContext { get; }

    /// <summary>
    /// Ctor.
    /// </summary>
    protected BaseRepository(TContext dbContext)
    {
        // Stored without taking ownership; nothing here disposes the context.
        DbContext = dbContext;
    }

    /// <inheritdoc />
    public Task<int> SaveChangesAsync(CancellationToken cancellationToken = default)
    {
        return DbContext.SaveChangesAsync(cancellationToken);
    }

    /// <inheritdoc />
    public int SaveChanges()
    {
        return DbContext.SaveChanges();
    }

    /// <inheritdoc />
    public IDbContextTransaction BeginTransaction()
    {
        // Starts the transaction on the context itself. CurrentTransaction then reports it to any
        // repository that uses the same context.
        return DbContext.BeginTransaction();
    }

    /// <inheritdoc />
    public IDbContextTransaction? CurrentTransaction => DbContext.CurrentTransaction;
}
