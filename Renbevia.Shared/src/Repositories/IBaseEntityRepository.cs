namespace Renbevia.Shared.Repositories;

using Microsoft.EntityFrameworkCore.Storage;

/// <summary>
/// All entity repositories implement this base interface
/// </summary>
public interface IBaseEntityRepository<T> : IBaseRepository, IDorlalorDbContext where T : IEntity {
    /// <summary>
    /// Gets all the entities, filtered by application id
    /// </summary>
    Task<T[]> GetAll(int applicationId);
    
    /// <summary>
    /// Gets a single entity by id, filtered by application id
    /// </summary>
    Task<T> GetById(int applicationId, int id);

    /// <summary>
    /// Finds an entity by id, this time without application filtering
    /// </summary>
    Task<T> FindById(int applicationId, int id);

    /// <summary>
    /// Adds an entity and saves it
    /// </summary>
    Task<T> Add(T entity);

    /// <summary>
    /// Remove does not save; call SaveChanges or SaveChangesAsync afterwards to persist the
    /// removal.
    /// </summary>
    void Remove(T entity);

    /// <summary>
    /// Update does not save either, unlike Add, so pending changes stay in the context until a
    /// save.
    /// </summary>
    void Update(T entity);
}

/// <summary>
/// These members mirror the Entity Framework Core DbContext, so repositories expose saves and
/// transactions directly.
/// </summary>
public interface IDorlalorDbContext {
	/// <summary>Saves all changes made in this context to the database.</summary>
	int SaveChanges();

	/// <summary>
	///     Asynchronously saves all changes made in this context to the database.
	/// </summary>
	/// <exception cref="DbUpdateException">An error is encountered while saving to the database.</exception>
	/// <exception cref="DbUpdateConcurrencyException">
	///     A concurrency violation is encountered while saving to the database.
	///     A concurrency violation occurs when an unexpected number of rows are affected during save.
	///     This is usually because the data in the database has been modified since it was loaded into memory.
	/// </exception>
	Task<int> SaveChangesAsync(CancellationToken cancellationToken = default(CancellationToken));

	/// <summary>
	///     Begins a new transaction for this context or throws an exception if a
	///     transaction is already started.
	/// </summary>
	/// <remarks>
	///     If the database provider for this context supports
	///     transactions, this creates a new transaction and registers it with the context so that
	///     all data access operations performed by this context are performed within that transaction.
	///     This transaction does not become the "current transaction" for the context, so UseTransaction
	///     is not required to opt-in. The only way to commit or rollback the transaction instance created by
	///     this method is to call Commit() or Rollback() on that returned transaction instance.
	///     If the database provider does not support transactions, this method returns null.
	///     For relational databases, transaction creation is delegated to the configured
	///     IExecutionStrategy. If you need to use savepoints, call BeginTransaction on the execution strategy instead.
	/// </remarks>
	IDbContextTransaction BeginTransaction();

	/// <summary>
	///     Gets the transaction the database is currently using.
	/// </summary>
	IDbContextTransaction CurrentTransaction { get; }
}

/// <summary>
/// All MelriVexDb entities inherit this
/// </summary>
public interface IEntity {
	/// <summary>
	/// Id is only unique together with ApplicationId; lookups take both values.
	/// </summary>
	int Id { get; set; }
	/// <summary>
	/// Every repository query filters by this value, so it must be set before Add.
	/// </summary>
	int ApplicationId { get; set; }
}

/// <summary>
/// Wrapper interface for any classes that define a Name property
/// </summary>
public interface IHasName {
	/// <summary>
	/// This lets shared code read and set a name on any entity without knowing its concrete type.
	/// </summary>
	string Name { get; set; }
}
