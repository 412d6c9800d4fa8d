/*
 * Stand-in for ABP's Volo.Abp.EntityFrameworkCore package, which is not served here: the context
 * base class that fills CreationTime, the module, the registration of a context on PostgreSQL with
 * its default repositories, and ConfigureByConvention.
 */
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.Data;
using Volo.Abp.Domain.Repositories;
using Volo.Abp.Modularity;

namespace Volo.Abp.EntityFrameworkCore
{
    public interface IEfCoreDbContext
    {
    }

    public abstract class AbpDbContext<TDbContext> : DbContext, IEfCoreDbContext
        where TDbContext : DbContext
    {
        protected AbpDbContext(DbContextOptions<TDbContext> options)
            : base(options)
        {
        }

        public override int SaveChanges(bool acceptAllChangesOnSuccess)
        {
            SetCreationTimes();
            return base.SaveChanges(acceptAllChangesOnSuccess);
        }

        public override Task<int> SaveChangesAsync(bool acceptAllChangesOnSuccess, CancellationToken cancellationToken = default)
        {
            SetCreationTimes();
            return base.SaveChangesAsync(acceptAllChangesOnSuccess, cancellationToken);
        }

        /// <summary>
        /// This stub overwrites CreationTime on every added entry that has the property, even when
        /// a value is already set, while ABP fills it only when it still holds the default value.
        /// </summary>
        private void SetCreationTimes()
        {
            foreach (var entry in ChangeTracker.Entries().Where(e => e.State == EntityState.Added))
            {
                if (entry.Metadata.FindProperty("CreationTime") != null)
                {
                    entry.Property("CreationTime").CurrentValue = DateTime.Now;
                }
            }
        }
    }

    public class AbpEntityFrameworkCoreModule : AbpModule
    {
    }

    public class AbpDbContextRegistrationOptions
    {
        public bool RegisterDefaultRepositories { get; private set; }

        // This stand-in has no aggregate roots, so repositories are only added with includeAllEntities.
        public void AddDefaultRepositories(bool includeAllEntities = false)
        {
            RegisterDefaultRepositories = includeAllEntities;
        }
    }
}

namespace Volo.Abp.EntityFrameworkCore.Modeling
{
    public static class AbpEntityTypeBuilderExtensions
    {
        // Maps the base-class properties that the entity has to columns of their own names.
        public static void ConfigureByConvention(this EntityTypeBuilder builder)
        {
            foreach (var name in new[] { "CreationTime", "TenantId" })
            {
                if (builder.Metadata.ClrType.GetProperty(name) != null)
                {
                    builder.Property(name).HasColumnName(name);
                }
            }
        }
    }
}

namespace Microsoft.Extensions.DependencyInjection
{
    using Volo.Abp.EntityFrameworkCore;

    public static class AbpEfCoreServiceCollectionExtensions
    {
        public static IServiceCollection AddAbpDbContext<TDbContext>(
            this IServiceCollection services,
            Action<AbpDbContextRegistrationOptions>? optionsBuilder = null)
            where TDbContext : AbpDbContext<TDbContext>
        {
            var options = new AbpDbContextRegistrationOptions();
            optionsBuilder?.Invoke(options);

            var name = typeof(TDbContext).GetCustomAttribute<ConnectionStringNameAttribute>()?.Name ?? "Default";
            services.AddDbContext<TDbContext>((provider, dbOptions) =>
            {
                var configuration = provider.GetRequiredService<IConfiguration>();
                // This stub always uses PostgreSQL, while ABP's AddAbpDbContext picks no provider
                // itself and takes it from what is configured in AbpDbContextOptions.
                dbOptions.UseNpgsql(configuration.GetConnectionString(name) ?? configuration.GetConnectionString("Default"));
            });

            foreach (var contextInterface in typeof(TDbContext).GetInterfaces()
                         .Where(i => i != typeof(IEfCoreDbContext) && typeof(IEfCoreDbContext).IsAssignableFrom(i)))
            {
                services.AddScoped(contextInterface, provider => provider.GetRequiredService<TDbContext>());
            }

            if (options.RegisterDefaultRepositories)
            {
                foreach (var set in typeof(TDbContext).GetProperties()
                             .Where(p => p.PropertyType.IsGenericType && p.PropertyType.GetGenericTypeDefinition() == typeof(DbSet<>)))
                {
                    var entityType = set.PropertyType.GetGenericArguments()[0];
                    var keyType = entityType.GetProperty("Id")!.PropertyType;
                    services.AddScoped(
                        typeof(IRepository<,>).MakeGenericType(entityType, keyType),
                        typeof(EfCoreRepository<,,>).MakeGenericType(typeof(TDbContext), entityType, keyType));
                }
            }

            return services;
        }
    }
}
