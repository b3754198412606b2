/*
 * Maintains quality inspection bills through the shared bill lifecycle hooks. Saving derives the
 * qualified quantity from the inspected and unqualified quantities. Audit requires a result and
 * balanced quantities, then sets each linked barcode to inspect-ok or inspect-ng. For bills
 * sourced from a production order, audit also writes the first-article result onto the order entry
 * and refreshes the order status. Unaudit rolls back the barcode changes, resets the entry's
 * first-article result from the latest audited first-article bill, and refreshes the order again.
 */
using Admin.NET.Core;
using Furion.FriendlyException;
using Microsoft.AspNetCore.Mvc;
using Lanvirex.Application.Model;
using Lanvirex.Core.Entity;
using Lanvirex.Core.Enum;
using Newtonsoft.Json;
using Lanvirex.Core.Extension;

namespace Lanvirex.Application;

[ApiDescriptionSettings("默认业务分组", Name = "QmInspect", Order = 100)]
public class QmInspectService : QmBaseBillService<QmInspect>, IDynamicApiController, ITransient
{
    /// <summary>
    /// Written as RelBillKey on every barcode change and passed to the rollback on unaudit, so
    /// unaudit only finds what audit wrote while both use this same string.
    /// </summary>
    protected string EntityName => "QmInspect";
    protected BdBarcodeService BarcodeService { get; }
    protected PrdMiService MiService { get; }

    public QmInspectService(IServiceProvider serviceProvider, SqlSugarRepository<QmInspect> rep) :
        base(serviceProvider, rep)
    {
        // Both services are resolved from the provider and used only by the audit and unaudit
        // hooks.
        BarcodeService = serviceProvider.GetService<BdBarcodeService>();
        MiService = serviceProvider.GetService<PrdMiService>();
    }

    protected override List<LiteSearchColumn> GetCustomQueryDefaultSearchColumns(
        IDictionary<string, QueryColumnInfo> columnInfos)
    {
        return
        [
            new LiteSearchColumn { FieldName = "BillNo", Op = DataQueryOp.Like, InputCtrl = InputCtrlType.Input },
            new LiteSearchColumn { FieldName = "SrcBillNo", Op = DataQueryOp.Like, InputCtrl = InputCtrlType.Input },
            new LiteSearchColumn { FieldName = "OrderBillNo", Op = DataQueryOp.Like, InputCtrl = InputCtrlType.Input },
            new LiteSearchColumn
                { FieldName = "BusinessType", Op = DataQueryOp.Equals, InputCtrl = InputCtrlType.Select },
            new LiteSearchColumn { FieldName = "InspectTime", Op = DataQueryOp.Like, InputCtrl = InputCtrlType.Input },
            new LiteSearchColumn { FieldName = "OperName", Op = DataQueryOp.Like, InputCtrl = InputCtrlType.Input },
            new LiteSearchColumn { FieldName = "Memo", Op = DataQueryOp.Like, InputCtrl = InputCtrlType.Input }
        ];
    }

    protected override List<string> GetCustomQueryDefaultFieldNames(IDictionary<string, QueryColumnInfo> columnInfos)
    {
        return
        [
            "BillNo",
            "DocumentStatus",
            "SrcBillNo",
            "OrderBillNo",
            "OutSrcBillNo",
            "OperName",
            "OperNo",
            "BusinessType",
            "MaterialNumber",
            "MaterialName",
            "MaterialSpecification",
            "UnitName",
            "InspectType",
            "InspectResult",
            "InspectHandle",
            "InspectTime",
            "BatchNo",
            "InspectQty",
            "OperFinishQty",
            "CustomerName",
            "InspectEmpName",
            "QualifiedQty",
            "UnqualifiedQty",
            "ReworkQty",
            "ScrapQty",
            "Memo",
            "Picture1",
            "Picture2",
            "Picture3"
        ];
    }

    protected override void OnBeforeAdd(QmInspect entity)
    {
        // Derived before the base hook runs, so the base sees the computed value. For example, 100
        // inspected with 3 unqualified stores 97, replacing any qualified quantity sent in.
        entity.QualifiedQty = entity.InspectQty - entity.UnqualifiedQty;
        base.OnBeforeAdd(entity);
    }

    protected override void OnBeforeUpdate(QmInspect entity)
    {
        // Same derivation as on add, so editing the unqualified quantity also changes the
        // qualified quantity.
        entity.QualifiedQty = entity.InspectQty - entity.UnqualifiedQty;
        base.OnBeforeUpdate(entity);
    }

    protected override void OnBeforeAudit(QmInspect entity)
    {
        // A bill with no result cannot be audited, since the barcode status set after audit is
        // chosen from this result.
        if (!entity.InspectResult.HasValue) throw Oops.Bah(ErrorCodes.QmErrorCode.QmInspect1000, entity.BillNo);
        // Checks the balance again before the base audit. For example, 100 inspected against 95
        // qualified and 3 unqualified is rejected with the bill number.
        if (entity.InspectQty != entity.QualifiedQty + entity.UnqualifiedQty)
            throw Oops.Bah(ErrorCodes.QmErrorCode.QmInspect1002, entity.BillNo);
        base.OnBeforeAudit(entity);
    }

    protected override void OnAfterAudit(QmInspect entity)
    {
        base.OnAfterAudit(entity);

        if (entity.BarcodeEntries is { Count: > 0 })
            UpdateBarcodeInfo(entity);
        if (entity.SrcBillKey == "PrdMi")
        {
            // Only first-article bills write their result onto the order entry whose EntryId
            // equals the source entry id; other business types go straight to the status refresh.
            if (entity.BusinessType == QmInspectBusinessType.FirstArticle)
                Rep.Change<PrdMiEntry>().AsUpdateable().SetColumns(u => new PrdMiEntry
                    {
                        FirstInspectResult = entity.InspectResult
                    })
                    .Where(u => u.EntryId == entity.SrcBillEntryId).ExecuteCommand();

            // Recomputes the source order's status; bills sourced from an order are expected to
            // carry SrcBillId.
            MiService.RefreshStatus([entity.SrcBillId!.Value]);
        }
    }

    protected override void OnAfterUnAudit(QmInspect entity)
    {
        base.OnAfterUnAudit(entity);

        // Rollback runs only when the bill has barcode entries, using the same entity name and
        // bill id that the audit changes were tagged with.
        if (entity.BarcodeEntries is { Count: > 0 })
            BarcodeService.RollbackBarcodeInfo(EntityName, entity.Id);

        if (entity.SrcBillKey == "PrdMi")
        {
            if (entity.BusinessType == QmInspectBusinessType.FirstArticle)
            {
                // Picks the most recently created audited first-article bill for the same order
                // and entry. Its result is written back, or null when none is found, which clears
                // the entry's first-article result.
                var lastDoc = Rep.AsQueryable()
                    .Where(u => u.BusinessType == QmInspectBusinessType.FirstArticle && u.DocumentStatus == DocumentStatus.Audited)
                    .Where(u => u.SrcBillKey == "PrdMi" && u.SrcBillId == entity.SrcBillId &&
                                u.SrcBillEntryId == entity.SrcBillEntryId).OrderByDescending(u => u.CreateTime)
                    .First();
                var lastInspectResult = lastDoc?.InspectResult;
                Rep.Change<PrdMiEntry>().AsUpdateable().SetColumns(u => new PrdMiEntry
                    {
                        FirstInspectResult = lastInspectResult
                    })
                    .Where(u => u.EntryId == entity.SrcBillEntryId).ExecuteCommand();
            }

            MiService.RefreshStatus([entity.SrcBillId!.Value]);
        }
    }

    private void UpdateBarcodeInfo(QmInspect entity)
    {
        // Builds one change per barcode entry and passes the whole list to the barcode service in
        // a single call.
        var barcodeChanges = entity.BarcodeEntries!.Select(barcodeEntry =>
        {
            // Quantity (with Replace), batch, dates, area, location and owner come from the
            // barcode itself, and the change links back to this bill. Status becomes inspect-ok
            // only for a Qualified result and inspect-ng for any other result.
            return new BdBarcodeChange
            {
                OpTranId = null,
                BarcodeId = barcodeEntry.BarcodeId,
                OpQty = barcodeEntry.Barcode.Qty,
                OpQtyType = OpQtyType.Replace,
                CurStatus = entity.InspectResult == QmInspectResult.Qualified
                    ? BdBarcodeStatus.InspectOk
                    : BdBarcodeStatus.InspectNg,
                BatchNo = barcodeEntry.Barcode.BatchNo,
                ProduceDate = barcodeEntry.Barcode.ProduceDate,
                ExpiryDate = barcodeEntry.Barcode.ExpiryDate,
                RelBillKey = EntityName,
                RelBillId = entity.Id,
                RelBillEntryId = null,
                RelBillNo = entity.BillNo,
                RelBillType = null,
                RelBillEntrySeq = null,
                SrcWhAreaId = null,
                SrcWhLocId = null,
                DestWhAreaId = barcodeEntry.Barcode.WhAreaId,
                DestWhLocId = barcodeEntry.Barcode.WhLocId,
                SrcOwnerId = null,
                DestOwnerId = barcodeEntry.Barcode.OwnerId
            };
        }).ToList();

        BarcodeService.UpdateBarcodeInfo(barcodeChanges);
    }
}
