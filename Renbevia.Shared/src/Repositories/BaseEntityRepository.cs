/*
 * Generic entity access over a DbSet that the subclass supplies, with every read filtered by
 * ApplicationId. Add, Remove and Update only stage changes; SaveChanges from the base class writes
 * them.
 */
using Microsoft.EntityFrameworkCore;

namespace Renbevia.Shared.Repositories;

public abstract class BaseEntityRepository<TContext, T>(TContext dbContext)
    : BaseRepository<TContext>(dbContext), IBaseEntityRepository<T>
    where TContext : IDorlalorDbContext
    where T : class, IEntity
{
    protected abstract DbSet<T> Entities { get; }

    public virtual async Task<T> Add(T entity)
    {
        var result = await Entities.AddAsync(entity);
        return result.Entity;
    }

    public virtual void Remove(T entity)
    {
        Entities.Remove(entity);
    }

    public virtual void Update(T entity)
    {
        Entities.Update(entity);
    }

    public virtual async Task<T> FindById(int applicationId, int id)
    {
        var entity = await Entities.Where(x => x.ApplicationId == applicationId)
            .FirstOrDefaultAsync(x => x.Id == id);
        // The `!` only silences the nullable warning. Callers get null when no row matches.
        return entity!;
    }

    public virtual async Task<T[]> GetAll(int applicationId)
    {
        return await Entities.Where(x => x.ApplicationId == applicationId).ToArrayAsync();
    }

    public virtual async Task<T> GetById(int applicationId, int id)
    {
        // Unlike FindById, this throws when no entity matches, or when more than one does.
        return await Entities.Where(x => x.ApplicationId == applicationId).SingleAsync(x => x.Id == id);
    }
}
