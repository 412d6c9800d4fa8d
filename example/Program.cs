/*
 * Does a host application's part: starts the module with AbpApplicationFactory, creates the
 * schema, saves one lab order line with two status events through its default repository and
 * reads it back through IMiniEmrDbContext.
 */
using Melteria.MiniEmr.EntityFrameworkCore;
using Melteria.MiniEmr.LabResults;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Volo.Abp;
using Volo.Abp.Domain.Repositories;

// The host reads its configuration from the executable's folder, so the settings files are looked
// up next to the build output.
using var application = await AbpApplicationFactory.CreateAsync<MiniEmrEntityFrameworkCoreModule>(
    options => options.Configuration.BasePath = AppContext.BaseDirectory);
await application.InitializeAsync();

// Id is left unset here and gets a value when the repository adds the line, and the read in the
// second scope looks the line up by that value.
var line = new LabOrderLineEntity { OrderServiceId = Guid.NewGuid(), OrderCode = "ORD-1001", PatientCode = "PAT-42", StatusName = "Collected" };
// The events are only added to the in-memory collection and are stored with the line by the same
// insert.
line.StatusHistory.Add(new LabStatusEventValueObject { GtsCode = "SC", GtsName = "Sample collected", MessageControlId = "MSG-1" });
line.StatusHistory.Add(new LabStatusEventValueObject { GtsCode = "SR", GtsName = "Sample received", MessageControlId = "MSG-2" });
using (var scope = application.ServiceProvider.CreateScope())
{
    // EnsureCreatedAsync creates tables only when the database has none, so it will not bring an
    // existing schema up to date.
    await scope.ServiceProvider.GetRequiredService<MiniEmrDbContext>().Database.EnsureCreatedAsync();
    // autoSave makes the default repository call SaveChanges at once; without it the line would
    // only be tracked when the scope ends.
    await scope.ServiceProvider.GetRequiredService<IRepository<LabOrderLineEntity, Guid>>().InsertAsync(line, autoSave: true);
}

// A new scope gives a new context with an empty change tracker, so the query reads the row back
// from the database instead of reusing the inserted instance.
using (var scope = application.ServiceProvider.CreateScope())
{
    var saved = await scope.ServiceProvider.GetRequiredService<IMiniEmrDbContext>().LabOrderLines.SingleAsync(x => x.Id == line.Id);
    Console.WriteLine($"Line {saved.OrderCode} for patient {saved.PatientCode}: {saved.StatusName}");
    foreach (var statusEvent in saved.StatusHistory)
    {
        Console.WriteLine($"  {statusEvent.GtsCode} {statusEvent.GtsName} ({statusEvent.MessageControlId})");
    }
}

await application.ShutdownAsync();
