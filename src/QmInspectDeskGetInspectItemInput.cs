/*
 * Query for inspection items by business type, optionally narrowed by material and operation.
 */
using Lanvirex.Core.Enum;

namespace Lanvirex.Application;

public class QmInspectDeskGetInspectItemInput
{
    public QmInspectBusinessType BusinessType { get; set; }
    public long? MaterialId { get; set; }
    public long? OperId { get; set; }
}
