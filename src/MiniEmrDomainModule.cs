/*
 * The module's domain layer, holding the lab entities and value objects that the EF Core module
 * maps.
 */
using Volo.Abp.Modularity;

namespace Melteria.MiniEmr;

public class MiniEmrDomainModule : AbpModule
{
}
