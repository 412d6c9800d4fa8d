/*
 * Starts the module as a host does, on a test database of its own that is dropped and created
 * afresh for the run. Each Service call resolves from a new scope, so reads see the database.
 */
using Melteria.MiniEmr.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp;
using Volo.Abp.Domain.Repositories;
using Xunit;

namespace Melteria.MiniEmr.Tests;

public class MiniEmrFixture : IAsyncLifetime
{
    private readonly List<IServiceScope> _scopes = new();

    public IAbpApplicationWithInternalServiceProvider Application { get; private set; } = null!;

    public async Task InitializeAsync()
    {
        Application = await AbpApplicationFactory.CreateAsync<MiniEmrEntityFrameworkCoreModule>(
            options => options.Configuration.BasePath = AppContext.BaseDirectory);
        await Application.InitializeAsync();
        await Service<MiniEmrDbContext>().Database.EnsureDeletedAsync();
        await Service<MiniEmrDbContext>().Database.EnsureCreatedAsync();
    }

    public async Task DisposeAsync()
    {
        _scopes.ForEach(scope => scope.Dispose());
        await Application.ShutdownAsync();
        Application.Dispose();
    }

    public T Service<T>() where T : notnull
    {
        var scope = Application.ServiceProvider.CreateScope();
        _scopes.Add(scope);
        return scope.ServiceProvider.GetRequiredService<T>();
    }

    public IRepository<T, Guid> Repository<T>() where T : class => Service<IRepository<T, Guid>>();

    public Task<T> InsertAsync<T>(T entity) where T : class => Repository<T>().InsertAsync(entity, autoSave: true);

    public Task InsertFailsAsync<T>(T entity) where T : class => Assert.ThrowsAsync<DbUpdateException>(() => InsertAsync(entity));
}

[CollectionDefinition("MiniEmr")]
public class MiniEmrCollection : ICollectionFixture<MiniEmrFixture>
{
}
