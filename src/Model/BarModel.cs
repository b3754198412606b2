using Furion.DependencyInjection;
using Furion.JsonSerialization;
using Mapster;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json;
using System.Collections.Concurrent;
using JsonIgnoreAttribute = System.Text.Json.Serialization.JsonIgnoreAttribute;
using Lanvirex.Application.Erp.Barcode.Dto;
using Lanvirex.Application.ErrorCodes;

namespace Lanvirex.Application.Model;

/// <summary>
/// 条码业务模型
/// </summary>
[SuppressSniffer]
public class BarModel : IBarModel
{
    /// <summary>
    /// 条码模型服务名称
    /// </summary>
    public string ModelServiceName { get; set; }

    /// <summary>
    /// 条码模型参数
    /// </summary>
    public BarModelParams ModelParams { get; set; }

    /// <summary>
    /// 条码模型字段架构
    /// </summary>
    public BarModelSchema ModelSchema { get; set; }

    /// <summary>
    /// 单据数据查询信息
    /// </summary>
    public DataQueryInfo BillDataQuery { get; set; }
}
