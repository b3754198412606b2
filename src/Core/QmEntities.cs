/*
 * Maps the quality-inspection tables for SqlSugar: an inspection bill with three levels of child
 * rows plus barcode rows, inspection item templates with their child rows, and defect reasons and
 * processes. SqlSugarExtension reads the Navigate attributes. IncludeNavCol loads them, and the
 * entry helpers insert, replace and delete only the OneToMany ones, writing the owner's primary
 * key into the link property each attribute names. Entries and BarcodeEntries link through the
 * child's own Id property, and deeper levels link through RelEntryId. OneToOne properties join the
 * foreign key named on this class, and the entry helpers never write them.
 */
using SqlSugar;
using Lanvirex.Core.Enum;

namespace Lanvirex.Core.Entity;

/// <summary>
/// 检验单
/// </summary>
[SugarTable("QmInspect")]
public class QmInspect : BillEntityBase
{
    public string Memo { get; set; }
    public QmInspectBusinessType BusinessType { get; set; }
    public long? CustomerId { get; set; }
    [Navigate(NavigateType.OneToOne, nameof(CustomerId))]
    public BdCustomer Customer { get; set; }
    /// <summary>
    /// This is a bare Id with no navigation property, so IncludeNavCol never loads a supplier;
    /// OperEmpId, EquipmentId and InspectItemId are the same.
    /// </summary>
    public long? SupplierId { get; set; }
    public int? OperNo { get; set; }
    public long? OperId { get; set; }
    [Navigate(NavigateType.OneToOne, nameof(OperId))]
    public EngOper Oper { get; set; }
    public long? MaterialId { get; set; }
    [Navigate(NavigateType.OneToOne, nameof(MaterialId))]
    public BdMaterial Material { get; set; }
    public long? UnitId { get; set; }
    [Navigate(NavigateType.OneToOne, nameof(UnitId))]
    public BdUnit Unit { get; set; }
    public decimal OperFinishQty { get; set; }
    public decimal InspectQty { get; set; }
    public string BatchNo { get; set; }
    public string OrderBillNo { get; set; }
    public string SrcBillKey { get; set; }
    public string SrcBillNo { get; set; }
    public int? SrcBillEntrySeq { get; set; }
    public long? SrcBillId { get; set; }
    public long? SrcBillEntryId { get; set; }
    public string InspectType { get; set; }
    /// <summary>
    /// Nullable. The QmInspect1000 message describes a bill without a result as one that cannot be
    /// audited.
    /// </summary>
    public QmInspectResult? InspectResult { get; set; }
    public QmInspectHandle? InspectHandle { get; set; }
    public DateTime? InspectTime { get; set; }
    /// <summary>
    /// The QmInspect1002 message ties InspectQty to QualifiedQty plus UnqualifiedQty, e.g. 100
    /// inspected as 97 qualified and 3 unqualified. ReworkQty and ScrapQty are not part of that
    /// sum.
    /// </summary>
    public decimal QualifiedQty { get; set; }
    public decimal UnqualifiedQty { get; set; }
    public decimal ReworkQty { get; set; }
    public decimal ScrapQty { get; set; }
    public long? InspectEmpId { get; set; }
    [Navigate(NavigateType.OneToOne, nameof(InspectEmpId))]
    public BdEmployee InspectEmp { get; set; }
    public long? OperEmpId { get; set; }
    public long? EquipmentId { get; set; }
    public string OutSrcBillNo { get; set; }
    public long? InspectItemId { get; set; }
    public string FirstPiece { get; set; }
    public bool IsSelfInspection { get; set; }
    public string Picture1 { get; set; }
    public string Picture2 { get; set; }
    public string Picture3 { get; set; }
    public decimal SamplingQty { get; set; }
    public long? LineId { get; set; }
    /// <summary>
    /// IncludeNavCol(true) loads this as Entries and Entries.DefectEntries only, leaving
    /// DefectProcessEntries unloaded. InsertEntriesAsync recurses and writes all three levels.
    /// </summary>
    [Navigate(NavigateType.OneToMany, nameof(QmInspectEntry.Id))]
    public List<QmInspectEntry> Entries { get; set; }
    /// <summary>
    /// InsertEntriesAsync writes this bill's primary key into each row's Id. The second layer of
    /// IncludeNavCol loads each row's Barcode.
    /// </summary>
    [Navigate(NavigateType.OneToMany, nameof(QmInspectBarcodeEntry.Id))]
    public List<QmInspectBarcodeEntry> BarcodeEntries { get; set; }
}

/// <summary>
/// 检验单明细
/// </summary>
[SugarTable("QmInspectEntry")]
public class QmInspectEntry : EntryEntityBase
{
    public string InspectChildItem { get; set; }
    public string InspectMethod { get; set; }
    public string InspectStdValue { get; set; }
    public string Memo { get; set; }
    public string InspectData1 { get; set; }
    public string InspectData2 { get; set; }
    public string InspectData3 { get; set; }
    public string InspectData4 { get; set; }
    public string InspectData5 { get; set; }
    public string InspectFloatValue { get; set; }
    public bool IsSpecial { get; set; }
    /// <summary>
    /// RelEntryId receives this entry row's primary key on insert. DeleteEntriesAsync finds these
    /// rows by it before removing the entry rows, so replacing a bill's Entries also clears their
    /// defect and process rows.
    /// </summary>
    [Navigate(NavigateType.OneToMany, nameof(QmInspectDefectEntry.RelEntryId))]
    public List<QmInspectDefectEntry> DefectEntries { get; set; }
}

/// <summary>
/// 检验单不良品明细
/// </summary>
[SugarTable("QmInspectDefectEntry")]
public class QmInspectDefectEntry : EntryEntityBase
{
    public long RelEntryId { get; set; }
    public long DefectReasonId { get; set; }
    public decimal UnqualifiedQty { get; set; }
    public string Memo { get; set; }
    [Navigate(NavigateType.OneToMany, nameof(QmInspectDefectProcessEntry.RelEntryId))]
    public List<QmInspectDefectProcessEntry> DefectProcessEntries { get; set; }
}

/// <summary>
/// 检验单不良品处理方式
/// </summary>
[SugarTable("QmInspectDefectProcessEntry")]
public class QmInspectDefectProcessEntry : EntryEntityBase
{
    public long RelEntryId { get; set; }
    public long DefectProcessId { get; set; }
    public string DefectProcessNumber { get; set; }
    public string DefectProcessName { get; set; }
    public string Memo { get; set; }
}

/// <summary>
/// 检验单条码明细
/// </summary>
[SugarTable("QmInspectBarcodeEntry")]
public class QmInspectBarcodeEntry : EntryEntityBase
{
    public long BarcodeId { get; set; }
    [Navigate(NavigateType.OneToOne, nameof(BarcodeId))]
    public BdBarcode Barcode { get; set; }
    public decimal InspectQty { get; set; }
    public long? DefectReasonId { get; set; }
}

/// <summary>
/// 检验项目
/// </summary>
[SugarTable("QmInspectItem")]
public class QmInspectItem : BdEntityBase
{
    public bool IsForbid { get; set; }
    public QmInspectBusinessType BusinessType { get; set; }
    public QmInspectBindType BindType { get; set; }
    public long? MaterialId { get; set; }
    public long? MaterialGroupId { get; set; }
    public long? OperId { get; set; }
    public string InspectType { get; set; }
    /// <summary>
    /// This links like QmInspect.Entries: each child row's Id receives this item's primary key.
    /// </summary>
    [Navigate(NavigateType.OneToMany, nameof(QmInspectItemEntry.Id))]
    public List<QmInspectItemEntry> Entries { get; set; }
}

/// <summary>
/// 检验项目明细
/// </summary>
[SugarTable("QmInspectItemEntry")]
public class QmInspectItemEntry : EntryEntityBase
{
    public string InspectChildItem { get; set; }
    public string InspectMethod { get; set; }
    public string InspectStdValue { get; set; }
    public string DataInputType { get; set; }
    public string InspectFloatValue { get; set; }
    public bool IsSpecial { get; set; }
}

/// <summary>
/// 检验项目明细的缺陷类型
/// </summary>
[SugarTable("QmInspectItemReasonEntry")]
public class QmInspectItemReasonEntry : EntryEntityBase
{
    /// <summary>
    /// No navigation property on QmInspectItemEntry targets this table, so the entry helpers
    /// neither insert nor delete these rows along with an item.
    /// </summary>
    public long RelEntryId { get; set; }
    public long DefectReasonTypeId { get; set; }
}

/// <summary>
/// 缺陷原因
/// </summary>
[SugarTable("QmDefectReason")]
public class QmDefectReason : BdEntityBase
{
    public long DefectTypeId { get; set; }
}

/// <summary>
/// 缺陷处理方式
/// </summary>
[SugarTable("QmDefectProcess")]
public class QmDefectProcess : BdEntityBase
{
    public bool IsForbid { get; set; }
    public long DefectReasonId { get; set; }
    /// <summary>
    /// This joins this row's DefectReasonId to the reason's primary key when loaded through
    /// IncludeNavCol.
    /// </summary>
    [Navigate(NavigateType.OneToOne, nameof(DefectReasonId))]
    public QmDefectReason DefectReason { get; set; }
}
