/*
 * Registers the module with ABP after the shared, domain and ABP EF Core modules, sets an Npgsql
 * compatibility switch and adds MiniEmrDbContext together with its repositories.
 */
using System;
using Melteria.Shared.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp.EntityFrameworkCore;
using Volo.Abp.Modularity;

namespace Melteria.MiniEmr.EntityFrameworkCore;

[DependsOn(
    typeof(sharedEntityFrameworkCoreModule),
    typeof(MiniEmrDomainModule),
    typeof(AbpEntityFrameworkCoreModule)
)]
public class MiniEmrEntityFrameworkCoreModule : AbpModule
{
    /// <summary>
    /// AppContext switches are process-wide, so this setting affects every Npgsql connection in the
    /// application, not only this context.
    /// </summary>
    public override void PreConfigureServices(ServiceConfigurationContext context)
    {
        // Required for Npgsql 6+ timestamptz mapping.
        AppContext.SetSwitch("Npgsql.EnableLegacyTimestampBehavior", true);
    }

    public override void ConfigureServices(ServiceConfigurationContext context)
    {
        context.Services.AddAbpDbContext<MiniEmrDbContext>(options =>
        {
            // With includeAllEntities set, default repositories are created for entities that are
            // not aggregate roots as well.
            options.AddDefaultRepositories(includeAllEntities: true);
        });
    }
}
