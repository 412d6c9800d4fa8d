/*
 * Builds the module's part of the EF Core model: it marks the lab value objects as owned types and
 * then applies the entity configuration classes in this assembly. ConfigureMiniEmr declares the
 * owned types itself, so it also works on a builder where PreDeclareMiniEmrOwnedTypes was not
 * called first.
 */
using Melteria.MiniEmr.LabAnswers;
using Melteria.MiniEmr.LabResults;
using Microsoft.EntityFrameworkCore;
using Volo.Abp;

namespace Melteria.MiniEmr.EntityFrameworkCore;

public static class MiniEmrDbContextModelCreatingExtensions
{
    public static void ConfigureMiniEmr(this ModelBuilder builder)
    {
        // Throws ArgumentNullException when builder is null.
        Check.NotNull(builder, nameof(builder));

        // Owned value objects are declared before ApplyConfigurationsFromAssembly,
        // which runs the per-entity configurations.
        builder.PreDeclareMiniEmrOwnedTypes();

        // Configuration classes are found by reflection, internal ones included, so a new
        // IEntityTypeConfiguration in this assembly is applied without being listed here.
        builder.ApplyConfigurationsFromAssembly(typeof(MiniEmrDbContext).Assembly);
    }

    /// <summary>
    /// Declares all owned (non-entity) value objects in this context's model
    /// before any entity configuration runs.
    /// </summary>
    public static void PreDeclareMiniEmrOwnedTypes(this ModelBuilder builder)
    {
        Check.NotNull(builder, nameof(builder));

        builder.Owned<LabAnswerValueObject>();
        builder.Owned<LabStatusEventValueObject>();
        builder.Owned<LabResultValueObject>();
    }
}
