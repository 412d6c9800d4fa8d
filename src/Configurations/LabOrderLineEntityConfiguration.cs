/*
 * Maps lab order lines to their table and stores each line's status history as owned rows in a
 * separate events table. Each event row gets a shadow int key and a shadow LabOrderLineId foreign
 * key, so neither appears on the value object. A unique index allows at most one line per tenant
 * and ordered service, so a second line for tenant T and service S fails on save. Plain
 * tenant-first indexes serve lookups by order and by patient.
 */
using Melteria.MiniEmr.LabResults;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Volo.Abp.EntityFrameworkCore.Modeling;

namespace Melteria.MiniEmr.Configurations;

internal class LabOrderLineEntityConfiguration : IEntityTypeConfiguration<LabOrderLineEntity>
{
    public void Configure(EntityTypeBuilder<LabOrderLineEntity> builder)
    {
        builder.ToTable(
            MiniEmrDbProperties.DbTablePrefix + "LabOrderLines",
            MiniEmrDbProperties.DbSchema
        );

        // ConfigureByConvention sets the audit-scalar defaults (CreationTime, IsDeleted,
        // TenantId, etc.). Owned collections are configured explicitly below.
        builder.ConfigureByConvention();

        builder.HasKey(x => x.Id);

        // Max lengths become column sizes, so longer strings fail when saved instead of being cut.
        builder.Property(x => x.OrderCode).HasMaxLength(64);
        builder.Property(x => x.PatientCode).HasMaxLength(64);
        builder.Property(x => x.StatusName).HasMaxLength(128);
        builder.Property(x => x.GtsStatusCode).HasMaxLength(64);
        builder.Property(x => x.GtsStatusName).HasMaxLength(128);
        builder.Property(x => x.StatusReason).HasMaxLength(512);
        builder.Property(x => x.Barcode).HasMaxLength(128);
        builder.Property(x => x.SampleType).HasMaxLength(128);
        builder.Property(x => x.Collector).HasMaxLength(128);
        builder.Property(x => x.OrderErrorReason).HasMaxLength(512);

        // StatusHistory is an owned collection stored in its own table, linked by the
        // LabOrderLineId foreign key and keyed by a generated Id.
        builder.OwnsMany<LabStatusEventValueObject>(
            x => x.StatusHistory,
            h =>
            {
                h.ToTable(
                    MiniEmrDbProperties.DbTablePrefix + "LabLineStatusEvents",
                    MiniEmrDbProperties.DbSchema
                );
                // The foreign key is a shadow property that EF Core fills from the owning line
                // when an event is added. An event removed from the collection is deleted rather
                // than orphaned.
                h.WithOwner().HasForeignKey("LabOrderLineId");
                // Each owned row needs its own key, and here that key is a database-generated int.
                h.Property<int>("Id").ValueGeneratedOnAdd();
                h.HasKey("Id");

                h.Property(e => e.GtsCode).HasMaxLength(64);
                h.Property(e => e.GtsName).HasMaxLength(128);
                h.Property(e => e.Reason).HasMaxLength(512);
                // An event without a MessageControlId cannot be saved.
                h.Property(e => e.MessageControlId).HasMaxLength(128).IsRequired();
                h.Property(e => e.Barcode).HasMaxLength(128);
                h.Property(e => e.SampleType).HasMaxLength(128);

                // Index on the dependent-side FK.
                h.HasIndex("LabOrderLineId");
            }
        );

        // Bind StatusHistory to its backing field for change tracking.
        builder
            .Navigation(x => x.StatusHistory)
            .UsePropertyAccessMode(PropertyAccessMode.Field);

        // Unique: at most one LabOrderLine per OrderService — application-level invariant enforced here at EF layer.
        builder.HasIndex(x => new { x.TenantId, x.OrderServiceId }).IsUnique();
        // These indexes are not unique, unlike the OrderServiceId index, so many lines may share
        // an order or a patient.
        builder.HasIndex(x => new { x.TenantId, x.OrderId });
        builder.HasIndex(x => new { x.TenantId, x.PatientId });
    }
}
