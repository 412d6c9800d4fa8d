/*
 * Exposes the module's four entity sets on an ABP context and builds the model in three steps: it
 * declares the owned value types, then runs ABP's base configuration, then applies the module's
 * own mapping through ConfigureMiniEmr.
 */
using Melteria.MiniEmr.LabAnswers;
using Melteria.MiniEmr.LabResults;
using Melteria.Shared.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using Volo.Abp.Data;
using Volo.Abp.EntityFrameworkCore;

namespace Melteria.MiniEmr.EntityFrameworkCore;

/// <summary>
/// ABP looks up the connection string registered under this name for this context.
/// </summary>
[ConnectionStringName("Ris")]
public class MiniEmrDbContext : AbpDbContext<MiniEmrDbContext>, IMiniEmrDbContext
{
    /// <summary>
    /// The null! initializer only silences the nullable warning, because EF Core assigns the sets
    /// when the context is constructed.
    /// </summary>
    public DbSet<OrderServiceLabAnswersEntity> OrderServiceLabAnswers { get; set; } = null!;

    public DbSet<PatientChronicAnswerEntity> PatientChronicAnswers { get; set; } = null!;

    public DbSet<LabOrderLineEntity> LabOrderLines { get; set; } = null!;

    public DbSet<LabResultVersionEntity> LabResultVersions { get; set; } = null!;

    public MiniEmrDbContext(DbContextOptions<MiniEmrDbContext> options)
        : base(options)
    {
    }

    protected override void OnModelCreating(ModelBuilder builder)
    {
        // Owned value objects are declared before the base configuration runs.
        builder.PreDeclareMiniEmrOwnedTypes();

        base.OnModelCreating(builder);
        builder.ConfigureMiniEmr();
    }
}
