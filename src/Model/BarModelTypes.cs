/*
 * These are the shapes the barcode model service works with. IBarModel is the configuration it
 * reads: the named service, field-name parameters for mapping, search columns and the bill table.
 * The page inputs and query parameter carry a request into SQL conditions, and BarBarcode holds
 * one bill row mapped into a barcode to be generated.
 */
using Lanvirex.Application.Erp.Barcode.Dto;

namespace Lanvirex.Application.Model;

/// <summary>
/// 条码业务模型
/// </summary>
public interface IBarModel
{
    string ModelServiceName { get; set; }
    BarModelParams ModelParams { get; set; }
    BarModelSchema ModelSchema { get; set; }
    DataQueryInfo BillDataQuery { get; set; }
}

/// <summary>
/// 条码模型服务
/// </summary>
public interface IBarModelService
{
    Task<SqlSugarPagedList<Dictionary<string, object>>> BillPage(string modelKey, BarModelBillPageInput input);
    Task<SqlSugarPagedList<Dictionary<string, object>>> BarcodePage(string modelKey, BarModelBarcodePageInput input);
    Task<List<BarBarcode>> NewBarcode(string modelKey, ErpNewBarcodeInput input);
    Task<long> Build(string modelKey, BarModelBuildInput input);
    Task UpdatePrintedQty(BarModelUpdatePrintedQtyInput input);
    Task Disuse(BarModelDisuseInput input);
}

/// <summary>
/// 单据数据查询信息
/// </summary>
public class DataQueryInfo
{
    /// <summary>
    /// 单据数据的表（或视图）名称
    /// </summary>
    public string TableName { get; set; }
}

/// <summary>
/// 单据数据查询参数
/// </summary>
public class BarBillDataQueryParam
{
    public string TableName { get; set; }
    /// <summary>
    /// This is built from the model's BillSearchColumns and the input's search values, and a
    /// BeforeBillPage override may replace it before the query reads it.
    /// </summary>
    public List<IConditionalModel> Conditions { get; set; }
}

/// <summary>
/// 查询字段
/// </summary>
public class SearchColumn : LiteSearchColumn
{
    public string Title { get; set; }
}

/// <summary>
/// 列表字段
/// </summary>
public class ListColumn
{
    public string FieldName { get; set; }
    public string Title { get; set; }
}

/// <summary>
/// 编辑字段
/// </summary>
public class EditColumn
{
    public string FieldName { get; set; }
    public string Title { get; set; }
}

/// <summary>
/// 单据 Id 与分录 Id 的组合
/// </summary>
public class ComboId
{
    public long Id { get; set; }
    public long? EntryId { get; set; }
}

/// <summary>
/// 待生成条码
/// </summary>
public class BarBarcode
{
    public long SrcBillId { get; set; }
    public string MaterialNumber { get; set; }
    public decimal BillQty { get; set; }
    /// <summary>
    /// BillQty is the bill's quantity and Qty the amount per barcode; NewBarcodeMapping fills both.
    /// </summary>
    public decimal Qty { get; set; }
    public BarcodeType BarcodeType { get; set; }
    public string OrgNumber { get; set; }
}
