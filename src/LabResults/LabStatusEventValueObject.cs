/*
 * One status event of a lab order line, as received in a message.
 */
namespace Melteria.MiniEmr.LabResults;

public class LabStatusEventValueObject
{
    public string? GtsCode { get; set; }

    public string? GtsName { get; set; }

    public string? Reason { get; set; }

    public string MessageControlId { get; set; } = null!;

    public string? Barcode { get; set; }

    public string? SampleType { get; set; }
}
