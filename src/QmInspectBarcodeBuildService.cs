/*
 * Builds barcodes for inspection bills under the named key "BdBarcodeFuncKey:qmInspect". It
 * creates one stock-status barcode per inspection bill whose id appears in the given ids, copying
 * its bill number, material, batch, unit and inspected quantity. Made-quantity recalculation does
 * nothing and no buildable quantity is reported.
 */
using Lanvirex.Core.Entity;
using Lanvirex.Core.Extension;
using Microsoft.AspNetCore.Mvc;
using Lanvirex.Core.Enum;
using Furion.FriendlyException;
using Lanvirex.Application.Model;

namespace Lanvirex.Application;

[Injection(Named = "BdBarcodeFuncKey:qmInspect")]
public class QmInspectBarcodeBuildService : BdBaseBarcodeBuildService, ITransient
{
    public QmInspectBarcodeBuildService(IServiceProvider serviceProvider) : base(serviceProvider)
    {
    }

    public override List<BdBarcode> CreateNewBarcodes(string modelKey, List<ComboId> comboIds)
    {
        var ret = new List<BdBarcode>();
        // Only the Id of each ComboId is used. Ids with no matching bill yield no barcode, and a
        // repeated id still yields one barcode, because the lookup is a Contains filter.
        var list = BarcodeCodeRuleRep.Context.Queryable<QmInspect>().IncludeNavCol(false).Where(u => comboIds.Select(v => v.Id).Contains(u.Id)).ToList();
        foreach (var qmInspect in list)
        {
            // Quantity is the bill's InspectQty, a missing material id becomes 0, and container,
            // owner, auxiliary property and warehouse placement are all left empty.
            ret.Add(new BdBarcode
            {
                FuncKey = modelKey,
                SrcBillKey = "QmInspect",
                SrcBillNo = qmInspect.BillNo,
                SrcBillId = qmInspect.Id,
                Status = BdBarcodeStatus.Stock,
                MaterialId = qmInspect.MaterialId ?? 0,
                Material = qmInspect.Material,
                BatchNo = qmInspect.BatchNo,
                BatchFile = null,
                ProduceDate = null,
                ExpiryDate = null,
                Qty = qmInspect.InspectQty,
                UnitId = qmInspect.UnitId,
                Unit = qmInspect.Unit,
                ContainerId = null,
                Container = null,
                OwnerId = 0,
                Owner = null,
                AuxPropValueId = null,
                AuxPropValue = null,
                WarehouseId = null,
                Warehouse = null,
                WhAreaId = null,
                WhArea = null,
                WhLocId = null,
                WhLoc = null
            });
        }

        return ret;
    }

    public override void ReCalcMadeQty(string modelKey, List<ComboId> comboIds)
    {
    }

    public override List<(ComboId, decimal)> GetCanMakeQty(string modelKey, List<ComboId> comboIds)
    {
        // Always empty, so no buildable quantity is reported for any id.
        return new List<(ComboId, decimal)>();
    }
}
