using Admin.NET.Core;
using Lanvirex.Core.Entity;

namespace Lanvirex.Application;

/// <summary>
/// 条码信息
/// </summary>
public class QmInspectDeskBarcodeInfo
{
    /// <summary>
    /// 条码ID
    /// </summary>
    public long? BarcodeId { get; set; }

    /// <summary>
    /// 条码
    /// </summary>
    public string? Barcode { get; set; }

    /// <summary>
    /// 单据扫描数量
    /// </summary>
    public decimal Qty { get; set; }

    /// <summary>
    /// 检验数量
    /// </summary>
    public decimal InspectQty { get; set; }

    /// <summary>
    /// 不良现象
    /// </summary>
    [CustomSerializeFields(true)]
    public QmDefectReason DefectReason { get; set; }
}
