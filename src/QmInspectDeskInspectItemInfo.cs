/*
 * Response item for the inspection desk: an inspection item's id, number and name, with its child
 * item list.
 */
namespace Lanvirex.Application;

public class QmInspectDeskInspectItemInfo
{
    public long InspectItemId { get; set; }
    public string InspectItemNumber { get; set; }
    public string InspectItemName { get; set; }

    public List<QmInspectDeskInspectChildItemInfo> InspectChildItemInfos { get; set; }
}
