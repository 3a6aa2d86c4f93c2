using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Storage;

namespace Renbevia.Shared.Repositories;

/// <summary>
/// Base interface for all repositories.
/// </summary>
public interface IBaseRepository: IDorlalorDbContext
{
    /// <summary>
    /// Save all changes made in this context to the database.
    /// </summary>
    /// <returns>Async task.</returns>
    Task<int> SaveChangesAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// Save all changes made in this context to the database.
    /// </summary>
    int SaveChanges();

    /// <summary>
    /// Begins a transaction on the underlying data provider/store.
    /// </summary>
    /// <returns>The started transaction.</returns>
    IDbContextTransaction BeginTransaction();

    /// <summary>
    /// Gets the transaction the context is currently using, or <c>null</c>
    /// if no transaction is in use.
    /// </summary>
    IDbContextTransaction? CurrentTransaction { get; }
}
