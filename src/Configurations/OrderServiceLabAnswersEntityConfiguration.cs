/*
 * Maps a per-order-service answer sheet whose answers are owned rows in a separate values table,
 * each with a shadow int key and a shadow OrderServiceLabAnswersId foreign key. The sheet is
 * unique on OrderServiceId alone, without TenantId, so a second sheet for the same ordered service
 * is rejected whichever tenant it belongs to. Lookups by order and by patient use tenant-first
 * indexes.
 */
using Melteria.MiniEmr.LabAnswers;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Volo.Abp.EntityFrameworkCore.Modeling;

namespace Melteria.MiniEmr.Configurations;

internal class OrderServiceLabAnswersEntityConfiguration : IEntityTypeConfiguration<OrderServiceLabAnswersEntity>
{
    public void Configure(EntityTypeBuilder<OrderServiceLabAnswersEntity> builder)
    {
        builder.ToTable(
            MiniEmrDbProperties.DbTablePrefix + "OrderServiceLabAnswers",
            MiniEmrDbProperties.DbSchema
        );

        builder.ConfigureByConvention();
        builder.HasKey(x => x.Id);

        // Map owned collection
        // LabAnswerValueObject entries live in their own table linked by OrderServiceLabAnswersId FK
        builder.OwnsMany(x => x.Answers, a =>
        {
            a.ToTable(
                MiniEmrDbProperties.DbTablePrefix + "OrderServiceLabAnswerValues",
                MiniEmrDbProperties.DbSchema
            );
            a.WithOwner().HasForeignKey("OrderServiceLabAnswersId");
            a.Property<int>("Id").ValueGeneratedOnAdd();
            a.HasKey("Id");
            // Question name, title and value are all required, so an answer with any of them null
            // fails on save. Value allows up to 2048 characters.
            a.Property(x => x.QuestionName).HasMaxLength(128).IsRequired();
            a.Property(x => x.QuestionTitle).HasMaxLength(512).IsRequired();
            a.Property(x => x.Value).HasMaxLength(2048).IsRequired();
        });

        // Bind Answers to its backing field for change tracking.
        builder.Navigation(x => x.Answers).UsePropertyAccessMode(PropertyAccessMode.Field);        
        // ---- Unique constraint: one sheet per OrderService ----
        builder.HasIndex(x => x.OrderServiceId).IsUnique();

        // ---- Indexes for query performance ----
        builder.HasIndex(x => new { x.TenantId, x.OrderId });
        builder.HasIndex(x => new { x.TenantId, x.PatientId });
    }
}
