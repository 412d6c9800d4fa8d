/*
 * The answer sheet of an ordered service: the answers given to the lab's questions for it.
 */
using Volo.Abp.Domain.Entities.Auditing;
using Volo.Abp.MultiTenancy;

namespace Melteria.MiniEmr.LabAnswers;

public class OrderServiceLabAnswersEntity : CreationAuditedEntity<Guid>, IMultiTenant
{
    private readonly List<LabAnswerValueObject> _answers = new();

    public Guid? TenantId { get; set; }

    public Guid OrderServiceId { get; set; }

    public Guid OrderId { get; set; }

    public Guid PatientId { get; set; }

    public ICollection<LabAnswerValueObject> Answers => _answers;
}
