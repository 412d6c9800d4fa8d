/*
 * Maps versioned lab results, where each version row owns its result values in a separate values
 * table with a shadow int key and a shadow LabResultVersionId foreign key. Unique indexes keep
 * version numbers from repeating per tenant and ordered service, allow only one row per tenant and
 * service with IsCurrent set, and persist each message control id at most once per tenant. For
 * service S, version 1 with IsCurrent false and version 2 with IsCurrent true can coexist, but
 * setting IsCurrent on version 1 again is rejected while version 2 still has it. The index filter
 * is raw SQL that names the quoted IsCurrent column, so renaming that column means changing the
 * filter text.
 */
using Melteria.MiniEmr.LabResults;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Volo.Abp.EntityFrameworkCore.Modeling;

namespace Melteria.MiniEmr.Configurations;

internal class LabResultVersionEntityConfiguration : IEntityTypeConfiguration<LabResultVersionEntity>
{
    public void Configure(EntityTypeBuilder<LabResultVersionEntity> builder)
    {
        builder.ToTable(
            MiniEmrDbProperties.DbTablePrefix + "LabResultVersions",
            MiniEmrDbProperties.DbSchema
        );

        builder.ConfigureByConvention();
        builder.HasKey(x => x.Id);

        // MessageControlId is required, and the unique index on it means saving the same message a
        // second time for a tenant fails instead of adding a row.
        builder.Property(x => x.MessageControlId).HasMaxLength(128).IsRequired();
        builder.Property(x => x.ReportFileName).HasMaxLength(256);
        // Each value also stores its own ResultStatus with the same 8-character limit.
        builder.Property(x => x.ResultStatus).HasMaxLength(8);

        // Values collection — owned entries stored in their own table, linked by LabResultVersionId.
        builder.OwnsMany(v => v.Values, v =>
        {
            v.ToTable(
                MiniEmrDbProperties.DbTablePrefix + "LabResultValues",
                MiniEmrDbProperties.DbSchema
            );
            // EF Core fills the foreign key from the owning version when values are added, and a
            // value removed from the collection is deleted.
            v.WithOwner().HasForeignKey("LabResultVersionId");
            v.Property<int>("Id").ValueGeneratedOnAdd();
            v.HasKey("Id");

            v.Property(e => e.Code).HasMaxLength(64).IsRequired();
            v.Property(e => e.Name).HasMaxLength(256);
            v.Property(e => e.Value).HasMaxLength(1024);
            v.Property(e => e.Unit).HasMaxLength(64);
            v.Property(e => e.Range).HasMaxLength(256);
            v.Property(e => e.Flag).HasMaxLength(16);
            v.Property(e => e.ResultStatus).HasMaxLength(8);
            v.Property(e => e.Validator).HasMaxLength(128);

            // Index on the dependent-side FK.
            v.HasIndex("LabResultVersionId");
        });

        // Bind Values to its backing field for change tracking.
        builder.Navigation(x => x.Values).UsePropertyAccessMode(PropertyAccessMode.Field);

        // Version numbers are unique per order service.
        builder.HasIndex(x => new { x.TenantId, x.OrderServiceId, x.Version }).IsUnique();

        // PARTIAL UNIQUE INDEX — enforces at-most-one-current-version per order service.
        // Historical rows (IsCurrent = false) do not interfere with this constraint.
        builder.HasIndex(x => new { x.TenantId, x.OrderServiceId })
               .IsUnique()
               .HasFilter("\"IsCurrent\"");

        // At-most-once persist per MID.
        builder.HasIndex(x => new { x.TenantId, x.MessageControlId }).IsUnique();

        // Query helper for fan-out lookups by local order line.
        builder.HasIndex(x => x.LabOrderLineId);
    }
}
