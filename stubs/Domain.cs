/*
 * Stand-in for ABP's Volo.Abp.Ddd.Domain package, which is not served here: the entity base class
 * with Id and CreationTime, and a default repository with the members this module's callers use,
 * working on an EF Core DbContext.
 */
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;

namespace Volo.Abp.Domain.Entities.Auditing
{
    public abstract class CreationAuditedEntity<TKey>
    {
        public virtual TKey Id { get; protected set; } = default!;

        /// <summary>Filled by AbpDbContext when the entity is inserted.</summary>
        public virtual DateTime CreationTime { get; protected set; }
    }
}

namespace Volo.Abp.Domain.Repositories
{
    public interface IRepository<TEntity, TKey>
        where TEntity : class
    {
        Task<TEntity> InsertAsync(TEntity entity, bool autoSave = false);

        Task<TEntity> UpdateAsync(TEntity entity, bool autoSave = false);

        /// <summary>Owned collections are loaded with the entity.</summary>
        Task<TEntity> GetAsync(TKey id);

        Task<List<TEntity>> GetListAsync(Expression<Func<TEntity, bool>> predicate);
    }

    public class EfCoreRepository<TDbContext, TEntity, TKey> : IRepository<TEntity, TKey>
        where TDbContext : DbContext
        where TEntity : class
    {
        private readonly TDbContext _dbContext;

        public EfCoreRepository(TDbContext dbContext)
        {
            _dbContext = dbContext;
        }

        public async Task<TEntity> InsertAsync(TEntity entity, bool autoSave = false)
        {
            await _dbContext.Set<TEntity>().AddAsync(entity);
            return await SaveAsync(entity, autoSave);
        }

        public Task<TEntity> UpdateAsync(TEntity entity, bool autoSave = false)
        {
            // A tracked entity is saved from its tracked changes, owned rows removed included.
            if (_dbContext.Entry(entity).State == EntityState.Detached)
            {
                _dbContext.Set<TEntity>().Update(entity);
            }

            return SaveAsync(entity, autoSave);
        }

        public async Task<TEntity> GetAsync(TKey id)
        {
            return await _dbContext.Set<TEntity>().FindAsync(id)
                ?? throw new InvalidOperationException($"There is no {typeof(TEntity).Name} with id {id}.");
        }

        public Task<List<TEntity>> GetListAsync(Expression<Func<TEntity, bool>> predicate)
        {
            return _dbContext.Set<TEntity>().Where(predicate).ToListAsync();
        }

        private async Task<TEntity> SaveAsync(TEntity entity, bool autoSave)
        {
            if (autoSave)
            {
                await _dbContext.SaveChangesAsync();
            }

            return entity;
        }
    }
}
