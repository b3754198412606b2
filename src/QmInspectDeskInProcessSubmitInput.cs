/*
 * Request body for an in-process submission from the inspection desk, with the same fields as the
 * first-article submission: bill and entry ids, quantity totals, inspector, result, handling,
 * optional line and images, barcodes and item results.
 */
using Lanvirex.Core.Enum;

namespace Lanvirex.Application;

public class QmInspectDeskInProcessSubmitInput
{
    public long BillId { get; set; }
    public long BillEntryId { get; set; }
    public decimal TotalInspectQty { get; set; }
    public decimal TotalSamplingQty { get; set; }
    public decimal TotalUnqualifiedQty { get; set; }
    public long InspectEmpId { get; set; }
    public QmInspectResult InspectResult { get; set; }
    public QmInspectHandle InspectHandle { get; set; }
    public long? LineId { get; set; }
    public List<string>? ImagePaths { get; set; }
    public List<QmInspectDeskSubmitBarcode> Barcodes { get; set; }
    public List<QmInspectDeskSubmitInspectEntryResult> InspectEntryResults { get; set; }
}
