/*
 * Maps chronic answers kept per patient rather than per order, one row per answer with a required
 * question name, title and value. A unique index on tenant, patient and question name keeps a
 * single answer per question. If patient P already has a row for question Q, inserting another row
 * for Q fails, so a changed answer has to update the existing row.
 */
using Melteria.MiniEmr.LabAnswers;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Volo.Abp.EntityFrameworkCore.Modeling;

namespace Melteria.MiniEmr.Configurations;

internal class PatientChronicAnswerEntityConfiguration : IEntityTypeConfiguration<PatientChronicAnswerEntity>
{
    public void Configure(EntityTypeBuilder<PatientChronicAnswerEntity> builder)
    {
        builder.ToTable(
            MiniEmrDbProperties.DbTablePrefix + "PatientChronicAnswers",
            MiniEmrDbProperties.DbSchema
        );

        builder.ConfigureByConvention();
        builder.HasKey(x => x.Id);

        builder.Property(x => x.QuestionName).HasMaxLength(128).IsRequired();
        builder.Property(x => x.QuestionTitle).HasMaxLength(512).IsRequired();
        builder.Property(x => x.Value).HasMaxLength(2048).IsRequired();

        // ---- Unique constraint: one answer per patient/question/tenant ----
        builder.HasIndex(x => new { x.TenantId, x.PatientId, x.QuestionName })
            .IsUnique();
    }
}
