/*
 * Jobs 6 and 7: order-service answer sheets and patient chronic answers, with their unique and
 * required rules.
 */
using Melteria.MiniEmr.LabAnswers;
using Xunit;

namespace Melteria.MiniEmr.Tests;

/// <summary>
/// These tests share one fixture and so one database with the other classes of the collection, so
/// each test uses fresh Guids to keep its rows apart.
/// </summary>
[Collection("MiniEmr")]
public class LabAnswersTests(MiniEmrFixture fixture)
{
    /// <summary>
    /// Builds a sheet with one valid answer, and change can alter that answer before it is added so
    /// that a single field becomes invalid.
    /// </summary>
    private static OrderServiceLabAnswersEntity NewSheet(Guid orderServiceId, Action<LabAnswerValueObject>? change = null)
    {
        var answer = new LabAnswerValueObject { QuestionName = "fasting", QuestionTitle = "Fasting?", Value = "yes" };
        change?.Invoke(answer);
        // Each sheet gets a new tenant, so when a reused OrderServiceId fails, that shows the
        // unique rule holds across tenants.
        var sheet = new OrderServiceLabAnswersEntity { TenantId = Guid.NewGuid(), OrderServiceId = orderServiceId };
        sheet.Answers.Add(answer);
        return sheet;
    }

    [Fact]
    public async Task Sheet_reads_back_with_its_answers()
    {
        var sheet = await fixture.InsertAsync(NewSheet(Guid.NewGuid()));

        // The repository comes from a new scope, so the single answer must have been stored and
        // read back from the database.
        var answer = Assert.Single((await fixture.Repository<OrderServiceLabAnswersEntity>().GetAsync(sheet.Id)).Answers);
        Assert.Equal(("fasting", "Fasting?", "yes"), (answer.QuestionName, answer.QuestionTitle, answer.Value));
    }

    [Fact]
    public async Task Sheet_save_fails_for_the_same_service_under_another_tenant_and_for_a_null_answer_field()
    {
        var first = await fixture.InsertAsync(NewSheet(Guid.NewGuid()));
        await fixture.InsertFailsAsync(NewSheet(first.OrderServiceId));
        await fixture.InsertFailsAsync(NewSheet(Guid.NewGuid(), a => a.QuestionName = null!));
        await fixture.InsertFailsAsync(NewSheet(Guid.NewGuid(), a => a.QuestionTitle = null!));
        await fixture.InsertFailsAsync(NewSheet(Guid.NewGuid(), a => a.Value = null!));
    }

    [Fact]
    public async Task Chronic_answer_is_one_row_per_question_that_updates_in_place()
    {
        var answer = await fixture.InsertAsync(new PatientChronicAnswerEntity
        {
            TenantId = Guid.NewGuid(), PatientId = Guid.NewGuid(), QuestionName = "smoker", QuestionTitle = "Smoker?", Value = "no",
        });
        // This row has the same tenant, patient and question as the first one and differs only in
        // Value, so the insert must fail.
        await fixture.InsertFailsAsync(new PatientChronicAnswerEntity
        {
            TenantId = answer.TenantId, PatientId = answer.PatientId, QuestionName = "smoker", QuestionTitle = "Smoker?", Value = "yes",
        });

        var repository = fixture.Repository<PatientChronicAnswerEntity>();
        var saved = await repository.GetAsync(answer.Id);
        saved.Value = "yes";
        // saved is tracked by this repository's context, so UpdateAsync skips Update and saves
        // only the changed Value.
        await repository.UpdateAsync(saved, autoSave: true);
        Assert.Equal("yes", (await fixture.Repository<PatientChronicAnswerEntity>().GetAsync(answer.Id)).Value);
    }
}
