/*
 * Tests the inspection desk HTTP endpoints: choosing an inspection item by how it is bound,
 * uploading an image, listing defect reasons with their processes, and scanning then submitting
 * for each desk kind. Each test seeds rows straight through the fixture's Db or Insert, calls an
 * endpoint through Get or Post, and checks the returned JSON body and the stored rows. xUnit
 * shares one AppFixture instance across all tests in the class, so rows seeded by one test may be
 * visible to another. For that reason the tests key their data by distinct names, codes or ids.
 */
using Lanvirex.Core.Entity;
using Lanvirex.Core.Enum;
using Xunit;

namespace Lanvirex.Application.Tests;

public class DeskTests : IClassFixture<AppFixture>
{
    private readonly AppFixture _app;

    public DeskTests(AppFixture app)
    {
        _app = app;
    }

    /// <summary>
    /// Inserts an inspection item and one entry whose EntryId is item.Id + 1; for example, item Id
    /// 40 gets entry 41, named after the item with "-size" appended. The returned item carries only
    /// that EntryId in Entries, so callers can read item.Entries[0].EntryId without reloading.
    /// </summary>
    private QmInspectItem AddItem(string name, QmInspectBusinessType businessType, QmInspectBindType bindType, long? materialId = null, long? groupId = null, long? operId = null)
    {
        var item = _app.Insert(new QmInspectItem { Name = name, BusinessType = businessType, BindType = bindType, MaterialId = materialId, MaterialGroupId = groupId, OperId = operId });
        _app.Db.Insertable(new QmInspectItemEntry { EntryId = item.Id + 1, Id = item.Id, Seq = 1, InspectChildItem = name + "-size" }).ExecuteCommand();
        item.Entries = [new QmInspectItemEntry { EntryId = item.Id + 1 }];
        return item;
    }

    /// <summary>
    /// The item bound to both operation and material beats the one bound to the operation alone,
    /// which beats the material binding, which beats the material-group binding.
    /// </summary>
    [Fact]
    public async Task GetInspectItemChoosesTheBindingByPrecedence()
    {
        const QmInspectBusinessType type = QmInspectBusinessType.ProcessCheck;
        // Both materials share group 77, but only `material` has direct bindings, so `grouped` can
        // reach items only through its group or the operation.
        var material = _app.Insert(new BdMaterial { Name = "Gear", MaterialGroupId = 77 });
        var grouped = _app.Insert(new BdMaterial { Name = "Gear2", MaterialGroupId = 77 });
        var lone = _app.Insert(new BdMaterial { Name = "Lone" });
        var oper = _app.Insert(new EngOper { Name = "Turning" });
        AddItem("byOperMaterial", type, QmInspectBindType.BindOperMaterial, material.Id, operId: oper.Id);
        AddItem("byOper", type, QmInspectBindType.BindOper, operId: oper.Id);
        AddItem("byMaterial", type, QmInspectBindType.BindMaterial, material.Id);
        AddItem("byGroup", type, QmInspectBindType.BindMaterialGroup, groupId: 77);

        // Falls back to the response's message when no item name comes back, so failed lookups can
        // be checked with the same helper.
        async Task<string> Name(long? materialId, long? operId)
        {
            var (_, body) = await _app.Post("api/qmInspectDesk/getInspectItem", new { businessType = type, materialId, operId });
            return (string)(body["inspectItemName"] ?? body["message"]);
        }

        Assert.Equal("byOperMaterial", await Name(material.Id, oper.Id));
        // The operation-and-material item is bound to `material`, not `grouped`, so the lookup
        // drops to the operation-only item.
        Assert.Equal("byOper", await Name(grouped.Id, oper.Id));
        Assert.Equal("byOper", await Name(null, oper.Id));
        // `material` is also in group 77, yet the direct material binding wins over byGroup.
        Assert.Equal("byMaterial", await Name(material.Id, null));
        Assert.Equal("byGroup", await Name(grouped.Id, null));
        // Lone has no group and no binding, so the endpoint returns a message naming the material
        // instead of an item.
        Assert.Contains("未查询到物料[Lone]所对应的检验项目", await Name(lone.Id, null));
    }

    [Fact]
    public async Task UploadImageStoresTheFileAndReturnsItsPath()
    {
        // Sends a PNG data URI holding the bytes 1, 2, 3; the response is an array of stored
        // paths, one per image.
        var (_, paths) = await _app.Post("api/qmInspectDesk/uploadImage", new { imageList = new[] { "data:image/png;base64," + Convert.ToBase64String([1, 2, 3]) } });

        var path = (string)paths[0];
        Assert.StartsWith($"upload/inspectResult/{DateTime.Now:yyyy}/", path);
        // Fetching the returned path through the client must give back the same three bytes, which
        // shows the file was stored and is served from that path.
        Assert.Equal([1, 2, 3], await _app.Client.GetByteArrayAsync(path));
    }

    [Fact]
    public async Task DefectReasonsListTheirEnabledProcesses()
    {
        // Links inspection item entry 4001 to defect reason type 9, so only reasons of type 9
        // should come back for that entry.
        _app.Db.Insertable(new QmInspectItemReasonEntry { EntryId = 5001, Id = 1, RelEntryId = 4001, DefectReasonTypeId = 9 }).ExecuteCommand();
        var scratch = _app.Insert(new QmDefectReason { Name = "Scratch", DefectTypeId = 9 });
        var dent = _app.Insert(new QmDefectReason { Name = "Dent", DefectTypeId = 9 });
        var other = _app.Insert(new QmDefectReason { Name = "Other", DefectTypeId = 8 });
        _app.Insert(new QmDefectProcess { Name = "Rework", DefectReasonId = scratch.Id });
        _app.Insert(new QmDefectProcess { Name = "Scrap", DefectReasonId = scratch.Id });
        // A forbidden process is left out of its reason's list.
        _app.Insert(new QmDefectProcess { Name = "Old", DefectReasonId = scratch.Id, IsForbid = true });
        _app.Insert(new QmDefectProcess { Name = "Polish", DefectReasonId = dent.Id });
        _app.Insert(new QmDefectProcess { Name = "Ignore", DefectReasonId = other.Id });

        var (_, reasons) = await _app.Get("api/qmInspectDesk/getDefectReasonAndProcess?inspectItemEntryId=4001");

        // Keys the results by reason name; a repeated name would make ToDictionary throw.
        var byName = reasons.ToDictionary(u => (string)u["defectReasonName"], u => u["defectProcesses"].Select(p => (string)p["defectProcessName"]).ToList());
        // Scratch and Dent are the type-9 reasons; Other, of type 8, and its process Ignore are
        // left out.
        Assert.Equal(2, byName.Count);
        // Assert.Equal on the list also checks order, so Rework must come before Scrap.
        Assert.Equal(["Rework", "Scrap"], byName["Scratch"]);
        Assert.Equal(["Polish"], byName["Dent"]);
    }

    /// <summary>
    /// Each row names a desk and the bill name its error message must mention. billKey picks the
    /// bill kind for the product desk, and lastExec sends the shipment barcode through its last
    /// executing bill rather than its source bill.
    /// </summary>
    [Theory]
    [InlineData("firstArticle", "制令单")]
    [InlineData("inProcess", "制令单")]
    [InlineData("product", "入库通知单", "StkInNotice")]
    [InlineData("product", "入库通知单", "PrdMi")]
    [InlineData("receive", "收货单")]
    [InlineData("shipment", "出库通知单")]
    [InlineData("shipment", "出库通知单", null, true)]
    public async Task ScanFindsTheBillAndSubmitStoresAnAuditedInspection(string desk, string billName, string billKey = null, bool lastExec = false)
    {
        var material = _app.Insert(new BdMaterial { Number = "M-" + desk, Name = "Part" });
        var item = AddItem("desk-" + desk, QmInspectBusinessType.ProcessCheck, QmInspectBindType.BindMaterial, material.Id);
        // Makes bill numbers and barcodes unique per row, for example "productStkInNotice" or
        // "shipment-last".
        var code = desk + billKey + (lastExec ? "-last" : "");
        var billNo = "DESK-" + code;
        long billId, entryId;
        // First-article and in-process barcodes start in Stock; every other desk starts from
        // InventoryUnqualified.
        var status = desk is "firstArticle" or "inProcess" ? BdBarcodeStatus.Stock : BdBarcodeStatus.InventoryUnqualified;
        // Product rows always pass billKey, so they land on StkInNotice or PrdMi; shipment has
        // none and falls to the default StkOutNotice case.
        switch (billKey ?? desk)
        {
            case "firstArticle" or "inProcess" or "PrdMi":
                billId = _app.Insert(new PrdMi { BillNo = billNo, DocumentStatus = DocumentStatus.Audited, MaterialId = material.Id }).Id;
                entryId = billId + 1;
                _app.Db.Insertable(new PrdMiEntry { EntryId = entryId, Id = billId, Seq = 1, OperNo = 10 }).ExecuteCommand();
                break;
            case "StkInNotice":
                billId = _app.Insert(new StkInNotice { BillNo = billNo, DocumentStatus = DocumentStatus.Audited }).Id;
                entryId = billId + 1;
                _app.Db.Insertable(new StkInNoticeEntry { EntryId = entryId, Id = billId, Seq = 1, MaterialId = material.Id, Qty = 4 }).ExecuteCommand();
                break;
            case "receive":
                billId = _app.Insert(new StkReceive { BillNo = billNo, DocumentStatus = DocumentStatus.Audited }).Id;
                entryId = billId + 1;
                _app.Db.Insertable(new StkReceiveEntry { EntryId = entryId, Id = billId, Seq = 1, MaterialId = material.Id, Qty = 4 }).ExecuteCommand();
                break;
            default:
                billId = _app.Insert(new StkOutNotice { BillNo = billNo, DocumentStatus = DocumentStatus.Audited }).Id;
                entryId = billId + 1;
                _app.Db.Insertable(new StkOutNoticeEntry { EntryId = entryId, Id = billId, Seq = 1, MaterialId = material.Id, Qty = 4 }).ExecuteCommand();
                break;
        }

        // A barcode last executed by the bill keeps another source bill.
        var barcode = _app.Insert(lastExec
            ? new BdBarcode { Barcode = "BC-" + code, Status = status, Qty = 4, SrcBillId = 1, SrcBillEntryId = 2, LastExecBillId = billId, LastExecBillEntryId = entryId }
            : new BdBarcode { Barcode = "BC-" + code, Status = status, Qty = 4, SrcBillId = billId, SrcBillEntryId = entryId });

        // An unknown code must be rejected with a message that names the code and the bill kind.
        var (_, wrong) = await _app.Get($"api/qmInspectDesk/{desk}ScanCode?scanCode=NOPE");
        var (_, scanned) = await _app.Get($"api/qmInspectDesk/{desk}ScanCode?scanCode=BC-{code}");
        // Submits 4 inspected, 2 sampled and 1 unqualified for the one barcode, with one measured
        // value for the item's entry.
        var (submitStatus, _) = await _app.Post($"api/qmInspectDesk/{desk}Submit", new
        {
            billKey, billId, billEntryId = entryId, totalInspectQty = 4, totalSamplingQty = 2, totalUnqualifiedQty = 1,
            inspectEmpId = 1, inspectResult = QmInspectResult.Unqualified, inspectHandle = 1, imagePaths = new[] { "a.png" },
            barcodes = new[] { new { barcodeId = barcode.Id, inspectQty = 4 } },
            inspectEntryResults = new[] { new { inspectItemId = item.Id, inspectItemEntryId = item.Entries[0].EntryId, inspectData1 = "9.9" } }
        });

        Assert.Contains($"NOPE 不是条码或者", (string)wrong["message"]);
        Assert.Contains(billName, (string)wrong["message"]);
        Assert.Equal(billNo, (string)scanned[0]["billNo"]);
        Assert.Equal(barcode.Id, (long)scanned[0]["barcodeInfos"][0]["barcodeId"]);
        Assert.Equal(200, submitStatus);
        // Single requires exactly one stored inspection for this source bill.
        var inspect = _app.Db.Queryable<QmInspect>().Includes(u => u.Entries).Includes(u => u.BarcodeEntries).Single(u => u.SrcBillId == billId);
        Assert.Equal(DocumentStatus.Audited, inspect.DocumentStatus);
        // 4 inspected minus 1 unqualified gives 3 qualified.
        Assert.Equal(3m, inspect.QualifiedQty);
        Assert.Equal("9.9", inspect.Entries.Single().InspectData1);
        Assert.Single(inspect.BarcodeEntries);
        // An unqualified result moves the scanned barcode to InspectNg.
        Assert.Equal(BdBarcodeStatus.InspectNg, _app.Db.Queryable<BdBarcode>().InSingle(barcode.Id).Status);
        // Only the first-article desk writes FirstInspectResult on the production entry.
        // In-process leaves it null, and the other desks expect null because no production entry
        // has this id.
        Assert.Equal(desk == "firstArticle" ? QmInspectResult.Unqualified : null, _app.Db.Queryable<PrdMiEntry>().First(u => u.EntryId == entryId)?.FirstInspectResult);
    }
}
