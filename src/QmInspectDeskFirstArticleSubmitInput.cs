/*
 * Request body for a first-article submission from the inspection desk. It carries the bill and
 * entry ids, total inspected, sampled and unqualified quantities, inspector, result and handling,
 * an optional line id and image paths, and per-barcode and per-item results.
 */
using Lanvirex.Core.Enum;

namespace Lanvirex.Application;

public class QmInspectDeskFirstArticleSubmitInput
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
