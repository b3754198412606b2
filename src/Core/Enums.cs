namespace Lanvirex.Core.Enum;

/// <summary>
/// 单据状态
/// </summary>
public enum DocumentStatus
{
    /// <summary>创建</summary>
    Draft = 0,
    /// <summary>已审核</summary>
    Audited = 2
}

/// <summary>
/// 检验业务类型
/// </summary>
public enum QmInspectBusinessType
{
    /// <summary>首件检验</summary>
    FirstArticle = 1,
    /// <summary>制程首件（与首件检验同值）</summary>
    ProcessCheckFst = FirstArticle,
    /// <summary>制程检验</summary>
    ProcessCheck = 3,
    /// <summary>产线全检</summary>
    ProcessCheckWhole = 4,
    /// <summary>来料检验</summary>
    IncomingInspection = 5,
    /// <summary>发货检验</summary>
    ShipmentInspection = 6
}

/// <summary>
/// 检验结果
/// </summary>
public enum QmInspectResult
{
    /// <summary>合格</summary>
    Qualified = 1,
    /// <summary>不合格</summary>
    Unqualified = 2
}

/// <summary>
/// 不良处理方式
/// </summary>
public enum QmInspectHandle
{
    /// <summary>无</summary>
    None = 0,
    /// <summary>返工</summary>
    Rework = 1,
    /// <summary>报废</summary>
    Scrap = 2,
    /// <summary>特采</summary>
    Concession = 3
}

/// <summary>
/// 检验项目绑定类型
/// </summary>
public enum QmInspectBindType
{
    /// <summary>绑定物料</summary>
    BindMaterial = 1,
    /// <summary>绑定物料分组</summary>
    BindMaterialGroup = 2,
    /// <summary>绑定工序</summary>
    BindOper = 3,
    /// <summary>绑定工序和物料</summary>
    BindOperMaterial = 4
}

/// <summary>
/// 条码状态
/// </summary>
public enum BdBarcodeStatus
{
    /// <summary>在库</summary>
    Stock = 1,
    /// <summary>检验合格</summary>
    InspectOk = 2,
    /// <summary>检验不合格</summary>
    InspectNg = 3,
    /// <summary>库存待检</summary>
    InventoryUnqualified = 4,
    /// <summary>作废</summary>
    Disused = 5
}

/// <summary>
/// 条码数量操作类型
/// </summary>
public enum OpQtyType
{
    /// <summary>替换为操作数量</summary>
    Replace = 1
}

/// <summary>
/// 条码类型
/// </summary>
public enum BarcodeType
{
    /// <summary>单品条码</summary>
    Unit = 1,
    /// <summary>包装条码</summary>
    Package = 2
}

/// <summary>
/// 查询操作符
/// </summary>
public enum DataQueryOp
{
    Like = 1,
    Equals = 2,
    Between = 3
}

/// <summary>
/// 查询输入控件类型
/// </summary>
public enum InputCtrlType
{
    Input = 1,
    Select = 2,
    DateRange = 3
}
