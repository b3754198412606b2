using System.Collections.Generic;

namespace Lanvirex.Application;

/// <summary>
/// 扫描信息
/// </summary>
public class QmInspectDeskScanInfo
{
    //单据标识
    public string BillKey { get; set; } 
    //单据Id
    public long? BillId { get; set; }
    //分录Id
    public long? BillEntryId { get; set; } 
    //单据编号
    public string? BillNo { get; set; }
    //单据数量
    public decimal Qty { get; set; }
    //产品ID
    public long MaterialId { get; set; } 
    //产品编码
    public string MaterialNumber { get; set; }
    //产品名称
    public string MaterialName { get; set; }
    //产品规格
    public string MaterialSpecification { get; set; }
    //工序ID
    public long? OperId { get; set; }
    //工序名称
    public string OperName { get; set; }
    //工序编号
    public int OperNo { get; set; }
    //条码信息
    public List<QmInspectDeskBarcodeInfo> BarcodeInfos { get; set; }
}
