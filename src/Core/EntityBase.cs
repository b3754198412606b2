using SqlSugar;
using Lanvirex.Core.Enum;

namespace Lanvirex.Core.Entity;

/// <summary>
/// 实体基类
/// </summary>
public abstract class EntityBase
{
    /// <summary>
    /// 主键Id
    /// </summary>
    [SugarColumn(IsPrimaryKey = true)]
    public long Id { get; set; }

    /// <summary>
    /// 创建时间
    /// </summary>
    public DateTime? CreateTime { get; set; }
}

/// <summary>
/// 基础资料实体基类
/// </summary>
public abstract class BdEntityBase : EntityBase
{
    /// <summary>
    /// 编码
    /// </summary>
    public string Number { get; set; }

    /// <summary>
    /// 名称
    /// </summary>
    public string Name { get; set; }
}

/// <summary>
/// 单据实体基类
/// </summary>
public abstract class BillEntityBase : EntityBase
{
    /// <summary>
    /// 单据编号
    /// </summary>
    public string BillNo { get; set; }

    /// <summary>
    /// 外部单据编号
    /// </summary>
    public string EsBillNo { get; set; }

    /// <summary>
    /// 单据状态
    /// </summary>
    public DocumentStatus DocumentStatus { get; set; }
}

/// <summary>
/// 分录实体基类
/// </summary>
public abstract class EntryEntityBase
{
    /// <summary>
    /// 分录Id
    /// </summary>
    [SugarColumn(IsPrimaryKey = true)]
    public long EntryId { get; set; }

    /// <summary>
    /// 单据Id
    /// </summary>
    public long Id { get; set; }

    /// <summary>
    /// 序号
    /// </summary>
    public int Seq { get; set; }
}

/// <summary>
/// 物料分录实体基类
/// </summary>
public abstract class MaterialEntryEntityBase : EntryEntityBase
{
    /// <summary>
    /// 物料Id
    /// </summary>
    public long MaterialId { get; set; }

    /// <summary>
    /// 单位Id
    /// </summary>
    public long UnitId { get; set; }

    /// <summary>
    /// 批次号
    /// </summary>
    public string BatchNo { get; set; }

    /// <summary>
    /// 数量
    /// </summary>
    public decimal Qty { get; set; }
}
