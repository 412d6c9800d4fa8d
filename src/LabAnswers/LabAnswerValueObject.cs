/*
 * One answer of an order-service answer sheet.
 */
namespace Melteria.MiniEmr.LabAnswers;

public class LabAnswerValueObject
{
    public string QuestionName { get; set; } = null!;

    public string QuestionTitle { get; set; } = null!;

    public string Value { get; set; } = null!;
}
