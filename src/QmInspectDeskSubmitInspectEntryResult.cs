/*
 * One inspection item's result in a desk submission: the item and item entry ids, five optional
 * text data slots, and optional defect-process details.
 */
using Lanvirex.Core.Entity;

namespace Lanvirex.Application;

public class QmInspectDeskSubmitInspectEntryResult
{
    public long InspectItemId { get; set; }
    public long InspectItemEntryId { get; set; }
    public string? InspectData1 { get; set; }
    public string? InspectData2 { get; set; }
    public string? InspectData3 { get; set; }
    public string? InspectData4 { get; set; }
    public string? InspectData5 { get; set; }

    public List<QmInspectDeskDefectProcess>? DefectProcesses { get; set; }
}
