/*
 * Exercises the barModel API against models stored as SysModelBar rows, whose JSON content names
 * the service for the model key, its parameters, its search schema and optionally a bill query.
 * All tests of the class share one fixture, so they see each other's rows: each uses its own model
 * key and barcode prefix to keep searches and counts apart.
 */
using Lanvirex.Core.Entity;
using Lanvirex.Core.Enum;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;
using Xunit;

namespace Lanvirex.Application.Tests;

public class BarModelTests : IClassFixture<AppFixture>
{
    private readonly AppFixture _app;

    public BarModelTests(AppFixture app)
    {
        _app = app;
    }

    private void AddModel(string modelKey, string serviceName, object billDataQuery = null)
    {
        _app.Db.Insertable(new SysModelBar
        {
            ModelKey = modelKey,
            ModelContent = JsonConvert.SerializeObject(new
            {
                ModelServiceName = serviceName,
                ModelParams = new { BillDataMaterialNumberFieldName = "BillNo", BillDataQtyFieldName = "InspectQty", DefaultPerBarcodeQty = 5, DefaultBarcodeType = "Unit" },
                ModelSchema = new { BarcodeSearchColumns = new[] { new { FieldName = "Barcode", Op = DataQueryOp.Like } } },
                BillDataQuery = billDataQuery
            })
        }).ExecuteCommand();
    }

    private long AddBarcode(string barcode, string orgNumber)
    {
        var row = new BdBarcode { Barcode = barcode, OrgNumber = orgNumber, Status = BdBarcodeStatus.Stock, Qty = 1 };
        _app.Db.Insertable(row).ExecuteCommand();
        return row.Id;
    }

    [Fact]
    public async Task SchemaAndParamsComeFromTheStoredModel()
    {
        AddModel("schemaModel", "BarcodeQueryService");
        // A row whose content is not JSON, to check that reading its schema is refused with status
        // 400 and code BarModel1003.
        _app.Db.Insertable(new SysModelBar { ModelKey = "badJson", ModelContent = "{ not json" }).ExecuteCommand();

        var (status, schema) = await _app.Get("api/barModel/getModelSchema?modelKey=schemaModel");
        var (_, modelParams) = await _app.Get("api/barModel/getModelParams?modelKey=schemaModel");
        var (badStatus, bad) = await _app.Get("api/barModel/getModelSchema?modelKey=badJson");

        Assert.Equal(200, status);
        Assert.Equal("Barcode", (string)schema["barcodeSearchColumns"][0]["fieldName"]);
        // Stored as "BillNo" but expected as "billNo": the test expects string values of the
        // parameters camel-cased, not only the keys.
        Assert.Equal("billNo", (string)modelParams["billDataMaterialNumberFieldName"]);
        Assert.Equal(400, badStatus);
        Assert.Equal("BarModel1003", (string)bad["code"]);
    }

    [Fact]
    public async Task BarcodePageFiltersBySearchValuesAndBrand()
    {
        AddModel("queryModel", "BarcodeQueryService");
        AddBarcode("QA-001", "A");
        AddBarcode("QA-002", "B");
        // Links user id 0 to org A only; with the cloud org filter on, the page is expected to
        // keep QA-001 and drop QA-002 of org B.
        _app.Db.Insertable(new BdUserCloudOrg { UserId = 0, OrgNumber = "A" }).ExecuteCommand();
        var input = new { page = 1, pageSize = 10, searchValues = new Dictionary<string, string[]> { ["Barcode"] = ["QA-"] } };

        var (status, all) = await _app.Post("api/barModel/barcodePage?modelKey=queryModel", input);
        var config = _app.Factory.Services.GetRequiredService<IConfiguration>();
        // Changes the flag in the running host's configuration; the finally block turns it back
        // off even if the assertion fails, so later tests in the shared host see it off.
        config["BdBarcode:EnableCloudOrgFilter"] = "true";
        try
        {
            var (_, brand) = await _app.Post("api/barModel/barcodePage?modelKey=queryModel", input);
            Assert.Equal(["QA-001"], brand["items"].Select(u => (string)u["Barcode"]));
        }
        finally
        {
            config["BdBarcode:EnableCloudOrgFilter"] = "false";
        }

        Assert.Equal(200, status);
        // Both QA- rows match the Like search while the filter is off; no other test of the class
        // adds a barcode starting with QA-.
        Assert.Equal(2, (int)all["total"]);
    }

    [Fact]
    public async Task BarcodeQueryServiceDoesNotListBillsOrBuild()
    {
        AddModel("queryOnly", "BarcodeQueryService", new { TableName = "QmInspect" });

        var (billStatus, _) = await _app.Post("api/barModel/billPage?modelKey=queryOnly", new { page = 1 });
        var (buildStatus, _) = await _app.Post("api/barModel/build?modelKey=queryOnly", new { comboIds = new[] { new { id = 1 } } });

        // Both calls are expected to answer 500 for a model served by BarcodeQueryService, while
        // its page, print and disuse calls answer 200.
        Assert.Equal(500, billStatus);
        Assert.Equal(500, buildStatus);
    }

    [Fact]
    public async Task UpdatePrintedQtyAndDisuseChangeTheRows()
    {
        AddModel("printModel", "BarcodeQueryService");
        var id = AddBarcode("PR-001", "A");

        // Called twice so the asserted PrintedQty of 2 shows that each call adds one.
        await _app.Post("api/barModel/updatePrintedQty?modelKey=printModel", new { ids = new[] { id } });
        await _app.Post("api/barModel/updatePrintedQty?modelKey=printModel", new { ids = new[] { id } });
        var (status, _) = await _app.Post("api/barModel/disuse?modelKey=printModel", new { ids = new[] { id } });

        var row = _app.Db.Queryable<BdBarcode>().InSingle(id);
        Assert.Equal(200, status);
        Assert.Equal(2, row.PrintedQty);
        Assert.Equal(BdBarcodeStatus.Disused, row.Status);
    }

    [Fact]
    public async Task BaseServiceListsMapsAndBuildsBarcodesForInspectBills()
    {
        AddModel("qmInspect", "BarModelService", new { TableName = "QmInspect" });
        // Last serial 7, prefix QI and length 4, so the built barcode is expected as QI0008:
        // serial 8 padded to four digits.
        _app.Db.Insertable(new BdBarcodeCodeRule { FuncKey = "qmInspect", Prefix = "QI", SerialLength = 4, LastSerialNo = 7 }).ExecuteCommand();
        var bill = new QmInspect { BillNo = "QM-BUILD", InspectQty = 12, MaterialId = 3 };
        _app.Db.Insertable(bill).ExecuteCommand();

        var (_, bills) = await _app.Post("api/barModel/billPage?modelKey=qmInspect", new { page = 1 });
        var (_, mapped) = await _app.Post("api/barModel/newBarcode?modelKey=qmInspect", new { ids = new[] { bill.Id } });
        var (status, count) = await _app.Post("api/barModel/build?modelKey=qmInspect", new { comboIds = new[] { new { id = bill.Id } } });

        var barcode = _app.Db.Queryable<BdBarcode>().Single(u => u.SrcBillId == bill.Id);
        Assert.Equal("QM-BUILD", (string)bills["items"][0]["BillNo"]);
        // billQty 12 is the bill's InspectQty, named by BillDataQtyFieldName; qty 5 is
        // DefaultPerBarcodeQty.
        Assert.Equal(12m, (decimal)mapped[0]["billQty"]);
        Assert.Equal(5m, (decimal)mapped[0]["qty"]);
        Assert.Equal(200, status);
        // One barcode is built, and it is expected to carry the bill's whole 12 rather than the
        // default 5.
        Assert.Equal(1, (long)count);
        Assert.Equal("QI0008", barcode.Barcode);
        Assert.Equal(12m, barcode.Qty);
        Assert.Equal(BdBarcodeStatus.Stock, barcode.Status);
    }
}
