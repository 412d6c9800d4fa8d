/*
 * One version of the result of an ordered service, with its result values. Only one version of a
 * service is current.
 */
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;

namespace Melteria.MiniEmr.LabResults;

public class LabResultVersionEntity : CreationAuditedEntity<Guid>, IMultiTenant
{
    private readonly List<LabResultValueObject> _values = new();

    public Guid? TenantId { get; set; }

    public Guid OrderServiceId { get; set; }

    public Guid LabOrderLineId { get; set; }

    public int Version { get; set; }

    public bool IsCurrent { get; set; }

    public string MessageControlId { get; set; } = null!;

    public string? ReportFileName { get; set; }

    public string? ResultStatus { get; set; }

    public ICollection<LabResultValueObject> Values => _values;
}
