using Lanvirex.Application.Model;

namespace Lanvirex.Application.Erp.Barcode.Dto;

/// <summary>
/// 单据列表查询输入：SearchValues 对应模型的单据查询字段
/// </summary>
public class BarModelBillPageInput : LanvirexPageInput
{
}

/// <summary>
/// 条码列表查询输入：SearchValues 对应模型的已生成条码查询字段
/// </summary>
public class BarModelBarcodePageInput : LanvirexPageInput
{
}

/// <summary>
/// 生成条码输入：单据 Id
/// </summary>
public class ErpNewBarcodeInput
{
    public List<long> Ids { get; set; }
}

/// <summary>
/// 构建条码输入
/// </summary>
public class BarModelBuildInput
{
    public List<ComboId> ComboIds { get; set; }
}

/// <summary>
/// 更新打印数量输入：条码 Id
/// </summary>
public class BarModelUpdatePrintedQtyInput
{
    public List<long> Ids { get; set; }
}

/// <summary>
/// 作废条码输入：条码 Id
/// </summary>
public class BarModelDisuseInput
{
    public List<long> Ids { get; set; }
}
