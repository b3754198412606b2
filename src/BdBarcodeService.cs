/*
 * Keeps barcodes in step with the bills that move them. UpdateBarcodeInfo applies a batch of
 * change records and stores them with the values they replaced. RollbackBarcodeInfo later writes
 * those values back for one bill and deletes its records. The two other methods read the
 * brand-permission switch and a user's brand numbers.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;

namespace Lanvirex.Application;

/// <summary>
/// 条码服务：多品牌权限，以及条码随单据的变更与回滚
/// </summary>
public class BdBarcodeService : ITransient
{
    protected SqlSugarRepository<BdBarcode> Rep { get; }
    protected IHttpContextAccessor HttpContextAccessor { get; }

    public BdBarcodeService(SqlSugarRepository<BdBarcode> rep, IHttpContextAccessor httpContextAccessor)
    {
        Rep = rep;
        HttpContextAccessor = httpContextAccessor;
    }

    /// <summary>
    /// 是否启用多品牌权限控制（配置 BdBarcode:EnableCloudOrgFilter）
    /// </summary>
    public bool IsEnableCloudOrgFilter()
    {
        // A missing key reads as false.
        return App.Configuration.GetValue<bool>("BdBarcode:EnableCloudOrgFilter");
    }

    /// <summary>
    /// 获取用户有权限的多品牌编码集合，不传用户时取当前用户（声明 UserId）
    /// </summary>
    public List<string> GetUserCloudOrgNumberByUserId(long? userId = null)
    {
        // Without an HTTP context or a numeric UserId claim the lookup uses user 0.
        userId ??= long.TryParse(HttpContextAccessor.HttpContext?.User.FindFirst("UserId")?.Value, out var id) ? id : 0;
        return Rep.Change<BdUserCloudOrg>().AsQueryable().Where(u => u.UserId == userId).Select(u => u.OrgNumber).ToList();
    }

    /// <summary>
    /// 按变更记录更新条码，变更前的状态、数量、库区、库位、货主记入变更记录
    /// </summary>
    public void UpdateBarcodeInfo(List<BdBarcodeChange> changes)
    {
        var barcodeIds = changes.Select(u => u.BarcodeId).ToList();
        var barcodes = Rep.AsQueryable().Where(u => barcodeIds.Contains(u.Id)).ToList().ToDictionary(u => u.Id);
        foreach (var change in changes)
        {
            // Every BarcodeId must exist or the indexer throws before anything is written;
            // repeated changes to one barcode apply in list order, each recording what the
            // previous one left.
            var barcode = barcodes[change.BarcodeId];
            change.PreStatus = barcode.Status;
            change.PreQty = barcode.Qty;
            change.SrcWhAreaId ??= barcode.WhAreaId;
            change.SrcWhLocId ??= barcode.WhLocId;
            change.SrcOwnerId ??= barcode.OwnerId;

            barcode.Status = change.CurStatus;
            if (change.OpQtyType == OpQtyType.Replace) barcode.Qty = change.OpQty;
            barcode.BatchNo = change.BatchNo;
            barcode.ProduceDate = change.ProduceDate;
            barcode.ExpiryDate = change.ExpiryDate;
            // Area and location follow the destination even when it is null; a null destination
            // owner keeps the current owner.
            barcode.WhAreaId = change.DestWhAreaId;
            barcode.WhLocId = change.DestWhLocId;
            barcode.OwnerId = change.DestOwnerId ?? barcode.OwnerId;
            barcode.LastExecBillId = change.RelBillId;
            barcode.LastExecBillEntryId = change.RelBillEntryId;
        }

        Rep.AsUpdateable(barcodes.Values.ToList()).IgnoreColumns(u => new { u.Material, u.Unit, u.Container, u.Owner, u.AuxPropValue, u.Warehouse, u.WhArea, u.WhLoc }).ExecuteCommand();
        Rep.Change<BdBarcodeChange>().InsertRange(changes);
    }

    /// <summary>
    /// 回滚单据对条码的变更（后变更的先回滚），并删除其变更记录
    /// </summary>
    public void RollbackBarcodeInfo(string relBillKey, long relBillId)
    {
        var changeRep = Rep.Change<BdBarcodeChange>();
        // Descending Id lets the earliest change's values land last: quantity 10 changed to 8 and
        // then to 5 is set back to 8, then to 10.
        var changes = changeRep.AsQueryable().Where(u => u.RelBillKey == relBillKey && u.RelBillId == relBillId)
            .OrderByDescending(u => u.Id).ToList();
        foreach (var change in changes)
        {
            // Only status, quantity, area, location and owner are restored, and a null source
            // owner is written as 0.
            Rep.AsUpdateable().SetColumns(u => new BdBarcode
            {
                Status = change.PreStatus,
                Qty = change.PreQty,
                WhAreaId = change.SrcWhAreaId,
                WhLocId = change.SrcWhLocId,
                OwnerId = change.SrcOwnerId ?? 0
            }).Where(u => u.Id == change.BarcodeId).ExecuteCommand();
        }

        changeRep.Delete(changes);
    }
}
