/*
 * Inspection desk types that the service and its inputs use: the submit inputs of the product,
 * receive and shipment desks (shaped like the in-process one, the product desk adding the scanned
 * row's BillKey), an item's child rows, defect reasons with their processes, and the attribute that
 * marks a navigation property serialized with its own fields.
 */
using Lanvirex.Core.Enum;

namespace Lanvirex.Application;

public class QmInspectDeskProductSubmitInput : QmInspectDeskInProcessSubmitInput
{
    public string BillKey { get; set; }
}

public class QmInspectDeskReceiveSubmitInput : QmInspectDeskInProcessSubmitInput
{
}

public class QmInspectDeskShipmentSubmitInput : QmInspectDeskInProcessSubmitInput
{
}

public class QmInspectDeskInspectChildItemInfo
{
    public long InspectItemEntryId { get; set; }
    public string InspectChildItem { get; set; }
    public string InspectMethod { get; set; }
    public string InspectStdValue { get; set; }
    public string DataInputType { get; set; }
    public string InspectFloatValue { get; set; }
    public bool IsSpecial { get; set; }
}

public class QmInspectDeskDefectReason
{
    public long DefectReasonId { get; set; }
    public string DefectReasonNumber { get; set; }
    public string DefectReasonName { get; set; }
    public List<QmInspectDeskDefectProcess> DefectProcesses { get; set; }
}

public class QmInspectDeskDefectProcess
{
    public long DefectReasonId { get; set; }
    public string DefectReasonNumber { get; set; }
    public string DefectReasonName { get; set; }
    public long DefectProcessId { get; set; }
    public string DefectProcessNumber { get; set; }
    public string DefectProcessName { get; set; }
}

[AttributeUsage(AttributeTargets.Property)]
public class CustomSerializeFieldsAttribute : Attribute
{
    public CustomSerializeFieldsAttribute(bool isSerialize)
    {
        IsSerialize = isSerialize;
    }

    public bool IsSerialize { get; }
}
