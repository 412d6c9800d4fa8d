/*
 * Stand-in for ABP's Volo.Abp.Data and Volo.Abp.MultiTenancy packages, which are not served here:
 * only the connection string name attribute and the multi-tenant marker that this module uses.
 */
namespace Volo.Abp.Data
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface)]
    public class ConnectionStringNameAttribute : Attribute
    {
        public string Name { get; }

        public ConnectionStringNameAttribute(string name)
        {
            Name = name;
        }
    }
}

namespace Volo.Abp.MultiTenancy
{
    public interface IMultiTenant
    {
        Guid? TenantId { get; }
    }
}
