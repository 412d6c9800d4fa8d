/*
 * The EF Core module that this program's data modules share and depend on.
 */
using Volo.Abp.Modularity;

namespace Melteria.Shared.EntityFrameworkCore;

public class sharedEntityFrameworkCoreModule : AbpModule
{
}
