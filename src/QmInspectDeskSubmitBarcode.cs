/*
 * One barcode in a desk submission: its inspected quantity and an optional defect reason id.
 */
using Lanvirex.Core.Entity;

namespace Lanvirex.Application;

public class QmInspectDeskSubmitBarcode
{
    public long BarcodeId { get; set; }
    public decimal InspectQty { get; set; }
    public long? DefectReasonId { get; set; }
}
