using Furion.FriendlyException;

namespace Lanvirex.Application.ErrorCodes;

/// <summary>
/// 条码错误码
/// </summary>
public enum BarErrorCode
{
    /// <summary>
    /// 条码模型不存在
    /// </summary>
    [ErrorCodeItemMetadata("条码模型[{0}]不存在")]
    BarModel1002,

    /// <summary>
    /// 条码模型配置不是有效的 JSON
    /// </summary>
    [ErrorCodeItemMetadata("条码模型[{0}]配置不是有效的 JSON")]
    BarModel1003
}

/// <summary>
/// 质量错误码
/// </summary>
public enum QmErrorCode
{
    /// <summary>
    /// 检验单没有检验结果
    /// </summary>
    [ErrorCodeItemMetadata("检验单[{0}]没有检验结果，不能审核")]
    QmInspect1000,

    /// <summary>
    /// 检验数量不等于合格数量与不合格数量之和
    /// </summary>
    [ErrorCodeItemMetadata("检验单[{0}]的检验数量不等于合格数量与不合格数量之和，不能审核")]
    QmInspect1002
}

/// <summary>
/// 生产错误码
/// </summary>
public enum PrdErrorCode
{
    /// <summary>
    /// 开工记录已汇报，不能删除
    /// </summary>
    [ErrorCodeItemMetadata("派工单[{0}]员工[{1}]于{2}的开工记录已汇报，不能删除")]
    PrdOperStartWork1001
}
