using Admin.NET.Core;
using Lanvirex.Core.Enum;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json;

namespace Lanvirex.Application.Model;

/// <summary>
/// 条码模型基本参数
/// </summary>
public class BarModelParams
{
    #region 模型基本参数设置

    /// <summary>
    /// 单据物料编码字段名称
    /// </summary>
    [JsonConverter(typeof(CamelCaseValueConverter))]
    public string BillDataMaterialNumberFieldName { get; set; }

    /// <summary>
    /// 单据报表数据类型
    /// </summary>
    public string BillTypeofIReportData { get; set; }

    /// <summary>
    /// 单据数量字段名称
    /// </summary>
    [JsonConverter(typeof(CamelCaseValueConverter))]
    public string BillDataQtyFieldName { get; set; }

    /// <summary>
    /// 是否严格控制生成总数
    /// </summary>
    public bool IsStrictControlMadeQty { get; set; }

    /// <summary>
    /// 单个条码的数量字段名称
    /// </summary>
    public string PerBarcodeQtyFieldName { get; set; }

    /// <summary>
    /// 默认单个条码对应的数量
    /// </summary>
    public decimal DefaultPerBarcodeQty { get; set; }

    /// <summary>
    /// 默认条码类型
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public BarcodeType DefaultBarcodeType { get; set; }

    /// <summary>
    /// 多品牌编码字段名称
    /// </summary>
    public string CloudOrgNumberFieldName { get; set; }

    #endregion
}
