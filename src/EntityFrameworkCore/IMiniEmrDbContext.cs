/*
 * Describes the same four entity sets as MiniEmrDbContext with getters only, so callers can query
 * through the interface but cannot replace the sets, and it carries the same connection string
 * name as the class.
 */
using Melteria.MiniEmr.LabAnswers;
using Melteria.MiniEmr.LabResults;
using Microsoft.EntityFrameworkCore;
using Volo.Abp.Data;
using Volo.Abp.EntityFrameworkCore;

namespace Melteria.MiniEmr.EntityFrameworkCore;

[ConnectionStringName("Ris")]
public interface IMiniEmrDbContext : IEfCoreDbContext
{
    DbSet<OrderServiceLabAnswersEntity> OrderServiceLabAnswers { get; }

    DbSet<PatientChronicAnswerEntity> PatientChronicAnswers { get; }

    DbSet<LabOrderLineEntity> LabOrderLines { get; }

    DbSet<LabResultVersionEntity> LabResultVersions { get; }
}
