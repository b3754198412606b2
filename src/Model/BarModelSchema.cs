namespace Lanvirex.Application.Model;

#region 条码模型基本信息

/// <summary>
/// 条码模型的字段架构
/// </summary>
public class BarModelSchema
{
    /// <summary>
    /// 模型指定：单据查询字段
    /// </summary>
    public List<SearchColumn> BillSearchColumns { get; set; }

    /// <summary>
    /// 模型指定：单据列表字段
    /// </summary>
    public List<ListColumn> BillListColumns { get; set; }

    /// <summary>
    /// 模型指定：已生成条码查询字段
    /// </summary>
    public List<SearchColumn> BarcodeSearchColumns { get; set; }

    /// <summary>
    /// 模型指定：已生成条码列表字段
    /// </summary>
    public List<ListColumn> BarcodeListColumns { get; set; }

    /// <summary>
    /// 模型指定：待生成条码编辑字段
    /// </summary>
    public List<EditColumn> BarcodeEditColumns { get; set; }
}
#endregion
