/*
 * Drives the inspection bill and start work record APIs end to end: rows are seeded straight into
 * the database, endpoints are called over HTTP, and results are checked both in the JSON answers
 * and in the rows left behind. The inspection tests cover audit checks, barcode status and first
 * article results; the start work test covers page names and refused deletes.
 */
using Lanvirex.Core.Entity;
using Lanvirex.Core.Enum;
using Xunit;

namespace Lanvirex.Application.Tests;

public class BillTests : IClassFixture<AppFixture>
{
    private readonly AppFixture _app;

    public BillTests(AppFixture app)
    {
        _app = app;
    }

    [Fact]
    public async Task InspectBillIsAddedPagedAuditedAndUnaudited()
    {
        var material = _app.Insert(new BdMaterial { Number = "M-01", Name = "Shaft" });
        var unit = _app.Insert(new BdUnit { Number = "PCS", Name = "Piece" });
        var barcode = _app.Insert(new BdBarcode { Barcode = "B-QM-1", Status = BdBarcodeStatus.Stock, Qty = 10 });

        // The add call answers the new bill's id, which later calls cast to long.
        var (_, id) = await _app.Post("api/qmInspect/add", new
        {
            billNo = "QM-001", materialId = material.Id, unitId = unit.Id, inspectQty = 10, unqualifiedQty = 2,
            inspectResult = QmInspectResult.Qualified, barcodeEntries = new[] { new { barcodeId = barcode.Id, inspectQty = 10 } }
        });
        var (_, page) = await _app.Post("api/qmInspect/page", new { searchValues = new Dictionary<string, string[]> { ["BillNo"] = ["QM-001"] } });
        // Audit and unaudit answer one result per id with isSuccess and message; the barcode is
        // read between the two calls to catch its audited status.
        var (_, audit) = await _app.Post("api/qmInspect/audit", new { ids = new[] { (long)id } });
        var audited = _app.Db.Queryable<BdBarcode>().InSingle(barcode.Id);
        var (_, unAudit) = await _app.Post("api/qmInspect/unAudit", new { ids = new[] { (long)id } });

        var row = page["items"].Single();
        Assert.Equal("M-01", (string)row["MaterialNumber"]);
        Assert.Equal("Piece", (string)row["UnitName"]);
        Assert.Equal(8m, (decimal)row["QualifiedQty"]);
        Assert.True((bool)audit[0]["isSuccess"]);
        // Audit moves the entry's barcode from Stock to InspectOk; unaudit is expected to bring it
        // back to Stock, return the bill to Draft and leave no BdBarcodeChange rows for the
        // barcode.
        Assert.Equal(BdBarcodeStatus.InspectOk, audited.Status);
        Assert.True((bool)unAudit[0]["isSuccess"]);
        Assert.Equal(BdBarcodeStatus.Stock, _app.Db.Queryable<BdBarcode>().InSingle(barcode.Id).Status);
        Assert.Equal(DocumentStatus.Draft, _app.Db.Queryable<QmInspect>().InSingle((long)id).DocumentStatus);
        Assert.False(_app.Db.Queryable<BdBarcodeChange>().Any(u => u.BarcodeId == barcode.Id));
    }

    [Fact]
    public async Task AuditRefusesBillsWithoutResultOrUnbalanced()
    {
        // No InspectResult while 1 inspected equals 1 qualified, so only the missing result can
        // refuse it.
        var noResult = _app.Insert(new QmInspect { BillNo = "QM-NR", InspectQty = 1, QualifiedQty = 1 });
        // 10 inspected against 5 qualified and no unqualified quantity set fails the balance check
        // even with a result.
        var unbalanced = _app.Insert(new QmInspect { BillNo = "QM-UB", InspectQty = 10, QualifiedQty = 5, InspectResult = QmInspectResult.Qualified });

        var (_, results) = await _app.Post("api/qmInspect/audit", new { ids = new[] { noResult.Id, unbalanced.Id } });

        Assert.False((bool)results[0]["isSuccess"]);
        Assert.Contains("QM-NR", (string)results[0]["message"]);
        // Checks the bill number and the wording for a missing result and for inspected quantity
        // not equal to qualified plus unqualified.
        Assert.Contains("没有检验结果", (string)results[0]["message"]);
        Assert.Contains("不等于合格数量与不合格数量之和", (string)results[1]["message"]);
        Assert.Equal(DocumentStatus.Draft, _app.Db.Queryable<QmInspect>().InSingle(unbalanced.Id).DocumentStatus);
    }

    [Fact]
    public async Task FirstArticleAuditWritesTheOrderEntryResultAndUnauditRestoresThePreviousOne()
    {
        var mi = _app.Insert(new PrdMi { BillNo = "MI-1" });
        // The entry holds its own key in EntryId and the order's key in Id; the bill points at
        // both through SrcBillId and SrcBillEntryId.
        var entry = new PrdMiEntry { EntryId = 9001, Id = mi.Id, Seq = 1 };
        _app.Db.Insertable(entry).ExecuteCommand();
        var bill = _app.Insert(new QmInspect
        {
            BillNo = "QM-FA", BusinessType = QmInspectBusinessType.FirstArticle, InspectQty = 1, QualifiedQty = 1,
            InspectResult = QmInspectResult.Qualified, SrcBillKey = "PrdMi", SrcBillId = mi.Id, SrcBillEntryId = entry.EntryId
        });

        // An older audited first article bill for the same entry, dated a day earlier and
        // Unqualified: after unaudit the entry and the order are expected to fall back to its
        // result.
        _app.Insert(new QmInspect
        {
            BillNo = "QM-FA-OLD", BusinessType = QmInspectBusinessType.FirstArticle, DocumentStatus = DocumentStatus.Audited, CreateTime = DateTime.Now.AddDays(-1),
            InspectResult = QmInspectResult.Unqualified, SrcBillKey = "PrdMi", SrcBillId = mi.Id, SrcBillEntryId = entry.EntryId
        });

        await _app.Post("api/qmInspect/audit", new { ids = new[] { bill.Id } });
        // Read between audit and unaudit: the order is expected to hold the Qualified result of
        // the bill just audited.
        var afterAudit = _app.Db.Queryable<PrdMi>().InSingle(mi.Id).FirstInspectStatus;
        await _app.Post("api/qmInspect/unAudit", new { ids = new[] { bill.Id } });

        Assert.Equal(QmInspectResult.Qualified, afterAudit);
        Assert.Equal(QmInspectResult.Unqualified, _app.Db.Queryable<PrdMiEntry>().InSingle(entry.EntryId).FirstInspectResult);
        Assert.Equal(QmInspectResult.Unqualified, _app.Db.Queryable<PrdMi>().InSingle(mi.Id).FirstInspectStatus);
    }

    [Fact]
    public async Task StartWorkRecordIsAddedPagedUpdatedAndDeletedUnlessReported()
    {
        // IsStarted starts true so the test can see the successful delete set it back to false.
        var dispatch = _app.Insert(new PrdDispatch { BillNo = "DP-1", IsStarted = true });
        var emp = _app.Insert(new BdEmployee { Number = "E1", Name = "Li" });
        var report = _app.Insert(new PrdOperReport { BillNo = "OR-1" });
        var department = _app.Insert(new BdDepartment { Name = "Assembly" });
        var equipment = _app.Insert(new BdEquipment { Number = "EQ1", Name = "Lathe" });

        var (_, id) = await _app.Post("api/prdOperStartWork/add", new { dispatchId = dispatch.Id, operEmpId = emp.Id, operReportId = report.Id, departmentId = department.Id, equipmentId = equipment.Id, startTime = "2026-01-02T08:00:00" });
        var (_, page) = await _app.Post("api/prdOperStartWork/page", new { searchValues = new Dictionary<string, string[]> { ["DispatchBillNo"] = ["DP-1"] } });
        // The update keeps an operation report id (5), so the delete right after is expected to be
        // refused with code PrdOperStartWork1001 and the dispatch bill number in the message.
        await _app.Post("api/prdOperStartWork/update", new { id = (long)id, dispatchId = dispatch.Id, operEmpId = emp.Id, operReportId = 5, startTime = "2026-01-02T08:00:00" });
        var (refusedStatus, refused) = await _app.Post("api/prdOperStartWork/delete", new { ids = new[] { (long)id } });
        // Clearing OperReportId straight in the database lets the second delete go through and
        // remove the only record.
        _app.Db.Updateable<PrdOperStartWork>().SetColumns(u => u.OperReportId == null).Where(u => u.Id == (long)id).ExecuteCommand();
        var (status, _) = await _app.Post("api/prdOperStartWork/delete", new { ids = new[] { (long)id } });

        var row = page["items"].Single();
        Assert.Equal(["Li", "OR-1", "Assembly", "EQ1", "Lathe"], new[] { "OperEmpName", "OperReportBillNo", "DepartmentName", "EquipmentNumber", "EquipmentName" }.Select(u => (string)row[u]));
        Assert.Equal(400, refusedStatus);
        Assert.Equal("PrdOperStartWork1001", (string)refused["code"]);
        Assert.Contains("DP-1", (string)refused["message"]);
        Assert.Equal(200, status);
        Assert.False(_app.Db.Queryable<PrdOperStartWork>().Any());
        Assert.False(_app.Db.Queryable<PrdDispatch>().InSingle(dispatch.Id).IsStarted);
    }
}
