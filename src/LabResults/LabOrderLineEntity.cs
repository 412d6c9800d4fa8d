/*
 * A lab order line: one ordered service of a patient's order with its current status and the
 * history of status events received for it.
 */
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;

namespace Melteria.MiniEmr.LabResults;

public class LabOrderLineEntity : CreationAuditedEntity<Guid>, IMultiTenant
{
    private readonly List<LabStatusEventValueObject> _statusHistory = new();

    public Guid? TenantId { get; set; }

    public Guid OrderServiceId { get; set; }

    public Guid OrderId { get; set; }

    public Guid PatientId { get; set; }

    public string? OrderCode { get; set; }

    public string? PatientCode { get; set; }

    public string? StatusName { get; set; }

    public string? GtsStatusCode { get; set; }

    public string? GtsStatusName { get; set; }

    public string? StatusReason { get; set; }

    public string? Barcode { get; set; }

    public string? SampleType { get; set; }

    public string? Collector { get; set; }

    public string? OrderErrorReason { get; set; }

    public ICollection<LabStatusEventValueObject> StatusHistory => _statusHistory;
}
