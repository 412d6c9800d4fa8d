/*
 * Jobs 4 and 5: lab order lines with their status history and lab result versions with their
 * values, their lookups, and the rules that make a save fail.
 */
using Melteria.MiniEmr.LabResults;
using Xunit;

namespace Melteria.MiniEmr.Tests;

[Collection("MiniEmr")]
public class LabResultsTests(MiniEmrFixture fixture)
{
    /// <summary>
    /// Builds a line with two events, SC then SR. messageControlId changes only the first event,
    /// and ids that are left out become fresh Guids so that lines do not clash.
    /// </summary>
    private static LabOrderLineEntity NewLine(Guid? tenantId = null, Guid? orderServiceId = null, string messageControlId = "MSG-1")
    {
        var line = new LabOrderLineEntity
        {
            TenantId = tenantId ?? Guid.NewGuid(), OrderServiceId = orderServiceId ?? Guid.NewGuid(), OrderId = Guid.NewGuid(), PatientId = Guid.NewGuid(),
        };
        line.StatusHistory.Add(new LabStatusEventValueObject { GtsCode = "SC", MessageControlId = messageControlId });
        line.StatusHistory.Add(new LabStatusEventValueObject { GtsCode = "SR", MessageControlId = "MSG-2" });
        return line;
    }

    /// <summary>
    /// Passing an earlier version as sameService copies its tenant, service and line ids, so the
    /// new version belongs to the same service. Null gives a version of a new service, and every
    /// call gets a new MessageControlId.
    /// </summary>
    private static LabResultVersionEntity NewVersion(LabResultVersionEntity? sameService, int version, bool isCurrent, string code = "HGB")
    {
        var result = new LabResultVersionEntity
        {
            TenantId = sameService?.TenantId ?? Guid.NewGuid(),
            OrderServiceId = sameService?.OrderServiceId ?? Guid.NewGuid(),
            LabOrderLineId = sameService?.LabOrderLineId ?? Guid.NewGuid(),
            Version = version,
            IsCurrent = isCurrent,
            MessageControlId = "MID-" + Guid.NewGuid(),
        };
        result.Values.Add(new LabResultValueObject { Code = code, Value = "13.5", Unit = "g/dL" });
        return result;
    }

    [Fact]
    public async Task Line_reads_back_with_its_events_and_is_found_by_order_and_by_patient()
    {
        var line = await fixture.InsertAsync(NewLine());

        var saved = await fixture.Repository<LabOrderLineEntity>().GetAsync(line.Id);
        // The test expects the events to come back in the order they were added.
        Assert.Equal(new[] { "SC", "SR" }, saved.StatusHistory.Select(e => e.GtsCode));
        Assert.Equal(line.Id, Assert.Single(await fixture.Repository<LabOrderLineEntity>().GetListAsync(x => x.OrderId == line.OrderId)).Id);
        Assert.Equal(line.Id, Assert.Single(await fixture.Repository<LabOrderLineEntity>().GetListAsync(x => x.PatientId == line.PatientId)).Id);
    }

    [Fact]
    public async Task Event_removed_from_the_history_is_deleted_on_save()
    {
        var line = await fixture.InsertAsync(NewLine());
        var repository = fixture.Repository<LabOrderLineEntity>();
        // The line is read through the same repository so that it stays tracked and the removal is
        // saved as a deleted event row.
        var tracked = await repository.GetAsync(line.Id);
        tracked.StatusHistory.Remove(tracked.StatusHistory.First(e => e.GtsCode == "SC"));
        await repository.UpdateAsync(tracked, autoSave: true);

        Assert.Equal("SR", Assert.Single((await fixture.Repository<LabOrderLineEntity>().GetAsync(line.Id)).StatusHistory).GtsCode);
    }

    [Fact]
    public async Task Line_save_fails_for_a_second_line_of_the_service_an_event_without_MessageControlId_and_a_too_long_string()
    {
        var first = await fixture.InsertAsync(NewLine());
        // This line has the same tenant and service as the first one, which breaks the rule of one
        // line per service.
        await fixture.InsertFailsAsync(NewLine(first.TenantId, first.OrderServiceId));
        // null! lets a null reach the non-nullable MessageControlId of the first event.
        await fixture.InsertFailsAsync(NewLine(messageControlId: null!));
        var tooLong = NewLine();
        // The test expects 65 characters to be more than the OrderCode column allows.
        tooLong.OrderCode = new string('x', 65);
        await fixture.InsertFailsAsync(tooLong);
    }

    [Fact]
    public async Task Old_and_current_versions_coexist_read_back_with_values_and_are_found_by_line()
    {
        // Version 1 is not current, so version 2 of the same service can be current beside it.
        var first = await fixture.InsertAsync(NewVersion(null, 1, isCurrent: false));
        await fixture.InsertAsync(NewVersion(first, 2, isCurrent: true));

        Assert.Equal("HGB", Assert.Single((await fixture.Repository<LabResultVersionEntity>().GetAsync(first.Id)).Values).Code);
        var versions = await fixture.Repository<LabResultVersionEntity>().GetListAsync(x => x.LabOrderLineId == first.LabOrderLineId);
        // The versions are sorted before comparing, since GetListAsync returns them in no set
        // order.
        Assert.Equal(new[] { 1, 2 }, versions.Select(v => v.Version).Order());
    }

    [Fact]
    public async Task Version_save_fails_for_a_second_current_a_repeated_version_or_message_and_a_value_without_Code()
    {
        var current = await fixture.InsertAsync(NewVersion(null, 1, isCurrent: true));
        // A second current version of the same service breaks the unique index on tenant and
        // service that is filtered on IsCurrent.
        await fixture.InsertFailsAsync(NewVersion(current, 2, isCurrent: true));
        // Version 1 of the same service repeats an existing version number, so it fails even
        // though it is not current.
        await fixture.InsertFailsAsync(NewVersion(current, 1, isCurrent: false));
        // This version is for a new service but has the same tenant and MessageControlId as the
        // first version, so only the message rule is broken.
        var sameMessage = NewVersion(null, 1, isCurrent: true);
        sameMessage.TenantId = current.TenantId;
        sameMessage.MessageControlId = current.MessageControlId;
        await fixture.InsertFailsAsync(sameMessage);
        await fixture.InsertFailsAsync(NewVersion(null, 1, isCurrent: true, code: null!));
    }
}
