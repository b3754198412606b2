using SqlSugar;

namespace Lanvirex.Core.Entity;

/// <summary>
/// 物料
/// </summary>
[SugarTable("BdMaterial")]
public class BdMaterial : BdEntityBase
{
    public string Specification { get; set; }
    public long? MaterialGroupId { get; set; }
    public bool IsBatchManage { get; set; }
    public bool IsKfPeriod { get; set; }
    public int ExpPeriod { get; set; }
    public string ExpUnit { get; set; }
}

/// <summary>
/// 单位
/// </summary>
[SugarTable("BdUnit")]
public class BdUnit : BdEntityBase
{
}

/// <summary>
/// 客户
/// </summary>
[SugarTable("BdCustomer")]
public class BdCustomer : BdEntityBase
{
}

/// <summary>
/// 员工
/// </summary>
[SugarTable("BdEmployee")]
public class BdEmployee : BdEntityBase
{
}

/// <summary>
/// 辅助属性值
/// </summary>
[SugarTable("BdAuxPropValue")]
public class BdAuxPropValue : BdEntityBase
{
}

/// <summary>
/// 批号档案
/// </summary>
[SugarTable("BdBatchFile")]
public class BdBatchFile : BdEntityBase
{
}

/// <summary>
/// 容器
/// </summary>
[SugarTable("BdContainer")]
public class BdContainer : BdEntityBase
{
}

/// <summary>
/// 货主
/// </summary>
[SugarTable("BdOwner")]
public class BdOwner : BdEntityBase
{
}

/// <summary>
/// 仓库
/// </summary>
[SugarTable("BdWarehouse")]
public class BdWarehouse : BdEntityBase
{
}

/// <summary>
/// 库区
/// </summary>
[SugarTable("BdWhArea")]
public class BdWhArea : BdEntityBase
{
}

/// <summary>
/// 库位
/// </summary>
[SugarTable("BdWhLoc")]
public class BdWhLoc : BdEntityBase
{
}

/// <summary>
/// 部门
/// </summary>
[SugarTable("BdDepartment")]
public class BdDepartment : BdEntityBase
{
}

/// <summary>
/// 设备
/// </summary>
[SugarTable("BdEquipment")]
public class BdEquipment : BdEntityBase
{
}

/// <summary>
/// 工序
/// </summary>
[SugarTable("EngOper")]
public class EngOper : BdEntityBase
{
}

/// <summary>
/// 刀具
/// </summary>
[SugarTable("EngCutter")]
public class EngCutter : BdEntityBase
{
}

/// <summary>
/// 用户的多品牌
/// </summary>
[SugarTable("BdUserCloudOrg")]
public class BdUserCloudOrg : EntityBase
{
    public long UserId { get; set; }
    public string OrgNumber { get; set; }
}

/// <summary>
/// 条码模型
/// </summary>
[SugarTable("SysModelBar")]
public class SysModelBar : EntityBase
{
    /// <summary>
    /// 模型标识
    /// </summary>
    public string ModelKey { get; set; }

    /// <summary>
    /// 模型配置（JSON）
    /// </summary>
    [SugarColumn(ColumnDataType = "text")]
    public string ModelContent { get; set; }
}
