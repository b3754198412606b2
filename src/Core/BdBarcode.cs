/*
 * Defines the barcode, its change log and its numbering rule. BdBarcodeService overwrites a
 * barcode's status, quantity, batch, location and owner from a BdBarcodeChange. It keeps the
 * overwritten values in that change so rollback can restore them. BdBaseBarcodeBuildService
 * numbers new barcodes from a BdBarcodeCodeRule, and DefaultQueryDefine turns the OneToOne
 * navigations on BdBarcode into LEFT JOINs for paged lists.
 */
using SqlSugar;
using Lanvirex.Core.Enum;

namespace Lanvirex.Core.Entity;

/// <summary>
/// 条码
/// </summary>
[SugarTable("BdBarcode")]
public class BdBarcode : EntityBase
{
    public string Barcode { get; set; }
    public string FuncKey { get; set; }
    public string OrgNumber { get; set; }
    public BdBarcodeStatus Status { get; set; }
    public int PrintedQty { get; set; }
    public string SrcBillKey { get; set; }
    public string SrcBillNo { get; set; }
    public long? SrcBillId { get; set; }
    public long? SrcBillEntryId { get; set; }
    /// <summary>
    /// Set from the change's RelBillId and RelBillEntryId on every update and not restored on
    /// rollback.
    /// </summary>
    public long? LastExecBillId { get; set; }
    public long? LastExecBillEntryId { get; set; }
    public long? CurMiEntryId { get; set; }
    public long MaterialId { get; set; }
    /// <summary>
    /// Joined by MaterialId; its columns appear in queries as MaterialNumber, MaterialName and so
    /// on.
    /// </summary>
    [Navigate(NavigateType.OneToOne, nameof(MaterialId))]
    public BdMaterial Material { get; set; }
    public string BatchNo { get; set; }
    /// <summary>
    /// Ignored and lacking a Navigate attribute, so it is neither stored nor joined.
    /// </summary>
    [SugarColumn(IsIgnore = true)]
    public BdBatchFile BatchFile { get; set; }
    public DateTime? ProduceDate { get; set; }
    public DateTime? ExpiryDate { get; set; }
    public decimal Qty { get; set; }
    public long? UnitId { get; set; }
    [Navigate(NavigateType.OneToOne, nameof(UnitId))]
    public BdUnit Unit { get; set; }
    public long? ContainerId { get; set; }
    [Navigate(NavigateType.OneToOne, nameof(ContainerId))]
    public BdContainer Container { get; set; }
    /// <summary>
    /// Non-nullable, so a rollback with no recorded source owner writes 0.
    /// </summary>
    public long OwnerId { get; set; }
    [Navigate(NavigateType.OneToOne, nameof(OwnerId))]
    public BdOwner Owner { get; set; }
    public long? AuxPropValueId { get; set; }
    [Navigate(NavigateType.OneToOne, nameof(AuxPropValueId))]
    public BdAuxPropValue AuxPropValue { get; set; }
    public long? WarehouseId { get; set; }
    [Navigate(NavigateType.OneToOne, nameof(WarehouseId))]
    public BdWarehouse Warehouse { get; set; }
    public long? WhAreaId { get; set; }
    [Navigate(NavigateType.OneToOne, nameof(WhAreaId))]
    public BdWhArea WhArea { get; set; }
    public long? WhLocId { get; set; }
    [Navigate(NavigateType.OneToOne, nameof(WhLocId))]
    public BdWhLoc WhLoc { get; set; }
}

/// <summary>
/// 条码变更记录：条码随单据变更的内容，以及变更前的状态和数量，供反审核回滚
/// </summary>
[SugarTable("BdBarcodeChange")]
public class BdBarcodeChange : EntityBase
{
    public long? OpTranId { get; set; }
    public long BarcodeId { get; set; }
    public decimal OpQty { get; set; }
    /// <summary>
    /// Only Replace changes the barcode quantity; with it, OpQty becomes the new Qty.
    /// </summary>
    public OpQtyType OpQtyType { get; set; }
    public BdBarcodeStatus CurStatus { get; set; }
    /// <summary>
    /// PreStatus and PreQty are filled by UpdateBarcodeInfo, not by the caller.
    /// </summary>
    public BdBarcodeStatus PreStatus { get; set; }
    public decimal PreQty { get; set; }
    public string BatchNo { get; set; }
    public DateTime? ProduceDate { get; set; }
    public DateTime? ExpiryDate { get; set; }
    /// <summary>
    /// RelBillKey and RelBillId together select the records RollbackBarcodeInfo undoes.
    /// </summary>
    public string RelBillKey { get; set; }
    public long? RelBillId { get; set; }
    public long? RelBillEntryId { get; set; }
    public string RelBillNo { get; set; }
    public string RelBillType { get; set; }
    public int? RelBillEntrySeq { get; set; }
    public long? SrcWhAreaId { get; set; }
    public long? SrcWhLocId { get; set; }
    public long? DestWhAreaId { get; set; }
    public long? DestWhLocId { get; set; }
    public long? SrcOwnerId { get; set; }
    public long? DestOwnerId { get; set; }
}

/// <summary>
/// 条码编码规则：条码 = 前缀 + 按流水号长度补零的流水号
/// </summary>
[SugarTable("BdBarcodeCodeRule")]
public class BdBarcodeCodeRule : EntityBase
{
    public string FuncKey { get; set; }
    public string Prefix { get; set; }
    /// <summary>
    /// Minimum digit count; PadLeft never shortens a longer serial.
    /// </summary>
    public int SerialLength { get; set; }
    /// <summary>
    /// Incremented once per generated barcode and saved back by Build.
    /// </summary>
    public long LastSerialNo { get; set; }
}
