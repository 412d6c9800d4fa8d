/*
 * One value of a lab result version.
 */
namespace Melteria.MiniEmr.LabResults;

/// <summary>
/// Code is the only non-nullable property, and the result tests expect a save to fail when a
/// value's Code is null.
/// </summary>
public class LabResultValueObject
{
    public string Code { get; set; } = null!;

    public string? Name { get; set; }

    public string? Value { get; set; }

    public string? Unit { get; set; }

    public string? Range { get; set; }

    public string? Flag { get; set; }

    public string? ResultStatus { get; set; }

    public string? Validator { get; set; }
}
