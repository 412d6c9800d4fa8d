/*
 * Jobs 1, 2, 3 and 8: the module's start, the schema it creates, its mapping on another context's
 * builder, and reading through IMiniEmrDbContext.
 */
using Melteria.MiniEmr.EntityFrameworkCore;
using Melteria.MiniEmr.LabAnswers;
using Melteria.MiniEmr.LabResults;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp;
using Xunit;

namespace Melteria.MiniEmr.Tests;

/// <summary>
/// The fixture's database also holds rows from the other test classes, so the queries here filter
/// by a fresh tenant or id.
/// </summary>
[Collection("MiniEmr")]
public class ModuleTests(MiniEmrFixture fixture)
{
    /// <summary>
    /// The seven expected table names carry the current prefix and are sorted so that they compare
    /// with sorted query results.
    /// </summary>
    private static readonly string[] Tables = new[]
    {
        "LabLineStatusEvents", "LabOrderLines", "LabResultValues", "LabResultVersions",
        "OrderServiceLabAnswers", "OrderServiceLabAnswerValues", "PatientChronicAnswers",
    }.Select(name => MiniEmrDbProperties.DbTablePrefix + name).Order().ToArray();

    [Fact]
    public void Start_registers_the_context_on_Ris_with_its_interface_and_four_repositories()
    {
        // Checks that Npgsql's legacy timestamp switch is on; under it DateTime maps to timestamp
        // without time zone, which the schema test expects.
        Assert.True(AppContext.TryGetSwitch("Npgsql.EnableLegacyTimestampBehavior", out var legacy) && legacy);
        using var scope = fixture.Application.ServiceProvider.CreateScope();
        var context = scope.ServiceProvider.GetRequiredService<MiniEmrDbContext>();
        // The interface resolves to the same scoped context instance, not a second context.
        Assert.Same(context, scope.ServiceProvider.GetRequiredService<IMiniEmrDbContext>());
        // The fixture's settings must point at the miniemr_tests database, which the fixture drops
        // and creates again at start.
        Assert.Contains("Database=miniemr_tests", context.Database.GetConnectionString());
        Assert.NotNull(fixture.Repository<LabOrderLineEntity>());
        Assert.NotNull(fixture.Repository<LabResultVersionEntity>());
        Assert.NotNull(fixture.Repository<OrderServiceLabAnswersEntity>());
        Assert.NotNull(fixture.Repository<PatientChronicAnswerEntity>());
    }

    [Fact]
    public async Task Start_falls_back_to_the_Default_connection_string_without_Ris()
    {
        // The working connection string is passed only as Default and no settings file is read, so
        // the context can connect only through the fallback name.
        var connectionString = fixture.Service<MiniEmrDbContext>().Database.GetConnectionString();
        using var application = await AbpApplicationFactory.CreateAsync<MiniEmrEntityFrameworkCoreModule>(options =>
        {
            options.Configuration.FileName = "no-settings-file";
            options.Configuration.CommandLineArgs = ["--ConnectionStrings:Default=" + connectionString, "--Abp:Telemetry:IsEnabled=false"];
        });
        await application.InitializeAsync();
        using var scope = application.ServiceProvider.CreateScope();
        Assert.True(await scope.ServiceProvider.GetRequiredService<MiniEmrDbContext>().Database.CanConnectAsync());
        await application.ShutdownAsync();
    }

    [Fact]
    public async Task Schema_has_the_seven_tables_the_partial_index_and_a_local_CreationTime()
    {
        // No tenant is set, so TenantId stays null, and the context fills CreationTime on save.
        var answer = await fixture.InsertAsync(new PatientChronicAnswerEntity { QuestionName = "q", QuestionTitle = "Q", Value = "v" });
        // A one-minute window around local time fails when CreationTime is set in UTC on a machine
        // whose clock is not on UTC.
        Assert.True(Math.Abs((DateTime.Now - answer.CreationTime).TotalMinutes) < 1);

        var database = fixture.Service<MiniEmrDbContext>().Database;
        // The query takes every table in the public schema, so the database must hold only the
        // module's tables; SqlQuery<string> needs the column aliased as Value.
        Assert.Equal(Tables, (await database.SqlQuery<string>(
            $"SELECT table_name AS \"Value\" FROM information_schema.tables WHERE table_schema = 'public'").ToListAsync()).Order());
        var versions = MiniEmrDbProperties.DbTablePrefix + "LabResultVersions";
        // The only index with a WHERE clause on the versions table must be the unique filtered
        // one.
        var partialIndex = await database.SqlQuery<string>(
            $"SELECT indexdef AS \"Value\" FROM pg_indexes WHERE tablename = {versions} AND indexdef LIKE '%WHERE%'").SingleAsync();
        Assert.StartsWith("CREATE UNIQUE", partialIndex);
        Assert.EndsWith("(\"TenantId\", \"OrderServiceId\") WHERE \"IsCurrent\"", partialIndex);
        Assert.Equal("timestamp without time zone", await database.SqlQuery<string>(
            $"SELECT DISTINCT data_type AS \"Value\" FROM information_schema.columns WHERE column_name = 'CreationTime'").SingleAsync());
    }

    [Fact]
    public void ConfigureMiniEmr_maps_the_same_tables_on_another_context_and_rejects_a_null_builder()
    {
        using var context = new OtherDbContext();
        // OtherDbContext only calls ConfigureMiniEmr, so its model must hold exactly the seven
        // tables.
        Assert.Equal(Tables, context.Model.GetEntityTypes().Select(type => type.GetTableName()).Order());
        Assert.Throws<ArgumentNullException>(() => ((ModelBuilder)null!).ConfigureMiniEmr());
        Assert.Throws<ArgumentNullException>(() => ((ModelBuilder)null!).PreDeclareMiniEmrOwnedTypes());
    }

    [Fact]
    public async Task The_four_sets_of_IMiniEmrDbContext_return_what_was_saved()
    {
        var tenantId = Guid.NewGuid();
        // Each set is queried by this fresh tenant, so SingleAsync finds exactly the row inserted
        // here despite rows from other tests.
        var line = await fixture.InsertAsync(new LabOrderLineEntity { TenantId = tenantId });
        var version = await fixture.InsertAsync(new LabResultVersionEntity { TenantId = tenantId, MessageControlId = "MID" });
        var sheet = await fixture.InsertAsync(new OrderServiceLabAnswersEntity { TenantId = tenantId, OrderServiceId = Guid.NewGuid() });
        var answer = await fixture.InsertAsync(new PatientChronicAnswerEntity { TenantId = tenantId, QuestionName = "q", QuestionTitle = "Q", Value = "v" });

        var context = fixture.Service<IMiniEmrDbContext>();
        Assert.Equal(line.Id, (await context.LabOrderLines.SingleAsync(x => x.TenantId == tenantId)).Id);
        Assert.Equal(version.Id, (await context.LabResultVersions.SingleAsync(x => x.TenantId == tenantId)).Id);
        Assert.Equal(sheet.Id, (await context.OrderServiceLabAnswers.SingleAsync(x => x.TenantId == tenantId)).Id);
        Assert.Equal(answer.Id, (await context.PatientChronicAnswers.SingleAsync(x => x.TenantId == tenantId)).Id);
    }

    private class OtherDbContext : DbContext
    {
        /// <summary>
        /// UseNpgsql without a connection string is enough to build the model, and this context
        /// never connects.
        /// </summary>
        protected override void OnConfiguring(DbContextOptionsBuilder options) => options.UseNpgsql();

        protected override void OnModelCreating(ModelBuilder builder) => builder.ConfigureMiniEmr();
    }
}
