/*
 * A patient's answer to a chronic question, kept per patient rather than per order.
 */
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;

namespace Melteria.MiniEmr.LabAnswers;

public class PatientChronicAnswerEntity : CreationAuditedEntity<Guid>, IMultiTenant
{
    public Guid? TenantId { get; set; }

    public Guid PatientId { get; set; }

    public string QuestionName { get; set; } = null!;

    public string QuestionTitle { get; set; } = null!;

    public string Value { get; set; } = null!;
}
