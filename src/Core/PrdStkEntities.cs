/*
 * Production and stock documents. The bill classes inherit BillNo and DocumentStatus from
 * BillEntityBase, and each entry class inherits EntryId as key plus Id pointing back to its bill.
 * PrdOperStartWork is a plain record whose OneToOne navigations become LEFT JOINs in
 * DefaultQueryDefine. Under PrdBillQueryDefine those joins expose only Number, Name, Specification
 * or BillNo, giving fields such as DispatchBillNo, MiBillNo, OperNumber or OperEmpName.
 */
using SqlSugar;
using Lanvirex.Core.Enum;

namespace Lanvirex.Core.Entity;

/// <summary>
/// 制令单
/// </summary>
[SugarTable("PrdMi")]
public class PrdMi : BillEntityBase
{
    public decimal Qty { get; set; }
    public long MaterialId { get; set; }
    public long UnitId { get; set; }
    public string BatchNo { get; set; }
    public string OrderBillNo { get; set; }

    /// <summary>
    /// 首检状态：各工序首检都合格为合格，有不合格为不合格，否则为空
    /// </summary>
    public QmInspectResult? FirstInspectStatus { get; set; }
}

/// <summary>
/// 制令单工序明细
/// </summary>
[SugarTable("PrdMiEntry")]
public class PrdMiEntry : EntryEntityBase
{
    public long? OperId { get; set; }
    public int OperNo { get; set; }
    public decimal FinishQty { get; set; }
    public QmInspectResult? FirstInspectResult { get; set; }
}

/// <summary>
/// 派工单
/// </summary>
[SugarTable("PrdDispatch")]
public class PrdDispatch : BillEntityBase
{
    /// <summary>
    /// 是否已开工（存在开工记录）
    /// </summary>
    public bool IsStarted { get; set; }
}

/// <summary>
/// 工序开工记录
/// </summary>
[SugarTable("PrdOperStartWork")]
public class PrdOperStartWork : EntityBase
{
    /// <summary>
    /// Non-nullable, yet still joined with LEFT JOIN, so rows without a matching dispatch stay in
    /// the list with empty dispatch fields.
    /// </summary>
    public long DispatchId { get; set; }
    [Navigate(NavigateType.OneToOne, nameof(DispatchId))]
    public PrdDispatch Dispatch { get; set; }
    public long? MiId { get; set; }
    [Navigate(NavigateType.OneToOne, nameof(MiId))]
    public PrdMi Mi { get; set; }
    public long? OperId { get; set; }
    [Navigate(NavigateType.OneToOne, nameof(OperId))]
    public EngOper Oper { get; set; }
    public int? OperNo { get; set; }
    /// <summary>
    /// Material is the only join that contributes MaterialSpecification, since among these targets
    /// only BdMaterial has that property.
    /// </summary>
    public long? MaterialId { get; set; }
    [Navigate(NavigateType.OneToOne, nameof(MaterialId))]
    public BdMaterial Material { get; set; }
    public long OperEmpId { get; set; }
    [Navigate(NavigateType.OneToOne, nameof(OperEmpId))]
    public BdEmployee OperEmp { get; set; }
    /// <summary>
    /// Through PrdBillQueryDefine this join contributes only OperReportBillNo, as PrdOperReport has
    /// no Number, Name or Specification.
    /// </summary>
    public long? OperReportId { get; set; }
    [Navigate(NavigateType.OneToOne, nameof(OperReportId))]
    public PrdOperReport OperReport { get; set; }
    public long? DepartmentId { get; set; }
    [Navigate(NavigateType.OneToOne, nameof(DepartmentId))]
    public BdDepartment Department { get; set; }
    public long? EquipmentId { get; set; }
    [Navigate(NavigateType.OneToOne, nameof(EquipmentId))]
    public BdEquipment Equipment { get; set; }
    public DateTime StartTime { get; set; }
}

/// <summary>
/// 工序汇报单
/// </summary>
[SugarTable("PrdOperReport")]
public class PrdOperReport : BillEntityBase
{
}

/// <summary>
/// 入库通知单
/// </summary>
[SugarTable("StkInNotice")]
public class StkInNotice : BillEntityBase
{
    public string OrderBillNo { get; set; }
}

/// <summary>
/// 入库通知单明细
/// </summary>
[SugarTable("StkInNoticeEntry")]
public class StkInNoticeEntry : MaterialEntryEntityBase
{
}

/// <summary>
/// 收货单
/// </summary>
[SugarTable("StkReceive")]
public class StkReceive : BillEntityBase
{
    /// <summary>
    /// No Navigate attribute, so DefaultQueryDefine adds no join and lists these only as raw ids.
    /// </summary>
    public long? CustomerId { get; set; }
    public long? SupplierId { get; set; }
}

/// <summary>
/// 收货单明细
/// </summary>
[SugarTable("StkReceiveEntry")]
public class StkReceiveEntry : MaterialEntryEntityBase
{
}

/// <summary>
/// 出库通知单
/// </summary>
[SugarTable("StkOutNotice")]
public class StkOutNotice : BillEntityBase
{
    /// <summary>
    /// As on StkReceive, these ids are listed raw, without joins.
    /// </summary>
    public long? CustomerId { get; set; }
    public long? SupplierId { get; set; }
    public string OrderBillNo { get; set; }
}

/// <summary>
/// 出库通知单明细
/// </summary>
[SugarTable("StkOutNoticeEntry")]
public class StkOutNoticeEntry : MaterialEntryEntityBase
{
}
