/*
 * The base barcode model service, resolved as "BarModelService" when a model's ModelServiceName
 * matches, and the base of the other named model services. The lists page rows of the model's bill
 * table and of the barcode table as dictionaries, filtered by the model's search columns; building
 * hands on to the build service named "BdBarcodeFuncKey:{modelKey}".
 */
namespace Lanvirex.Application.Model;

/// <summary>
/// 条码模型服务基类
/// </summary>
[Injection(Named = "BarModelService")]
public class BarModelService : IBarModelService, ITransient
{
    protected IServiceProvider ServiceProvider { get; }
    protected BarModelManageService BarModelManageService { get; }
    protected BdBarcodeService BarcodeService { get; }
    protected SqlSugarRepository<BdBarcode> BarcodeRep { get; }

    /// <summary>
    /// Dependencies come from GetService, which gives null for an unregistered type instead of
    /// failing here.
    /// </summary>
    public BarModelService(IServiceProvider serviceProvider)
    {
        ServiceProvider = serviceProvider;
        BarModelManageService = serviceProvider.GetService<BarModelManageService>();
        BarcodeService = serviceProvider.GetService<BdBarcodeService>();
        BarcodeRep = serviceProvider.GetService<SqlSugarRepository<BdBarcode>>();
    }

    public virtual Task<SqlSugarPagedList<Dictionary<string, object>>> BillPage(string modelKey, BarModelBillPageInput input)
    {
        var model = BarModelManageService.GetModel(modelKey);
        var queryParam = new BarBillDataQueryParam
        {
            TableName = model.BillDataQuery.TableName,
            Conditions = LiteSearchColumn.ToConditionalModels(model.ModelSchema.BillSearchColumns ?? [], input.SearchValues)
        };
        // The hook runs after the default table and conditions are built and before they are read,
        // so an override can replace either, e.g. with another view name.
        BeforeBillPage(modelKey, input, queryParam);
        return BarcodeRep.Context.Queryable<dynamic>().AS(queryParam.TableName).Where(queryParam.Conditions)
            .ToDictionaryPagedListAsync(input.Page, input.PageSize);
    }

    public virtual Task<SqlSugarPagedList<Dictionary<string, object>>> BarcodePage(string modelKey, BarModelBarcodePageInput input)
    {
        var query = BarcodeRep.Context.Queryable<dynamic>().AS(BarcodeRep.Context.EntityMaintenance.GetTableName<BdBarcode>());
        BeforeBarcodePage(modelKey, input, query);
        return query.ToDictionaryPagedListAsync(input.Page, input.PageSize);
    }

    public virtual async Task<List<BarBarcode>> NewBarcode(string modelKey, ErpNewBarcodeInput input)
    {
        var model = BarModelManageService.GetModel(modelKey);
        // The Ids are joined into one In condition, e.g. [5, 9] becomes "5,9"; the bill table or
        // view needs an Id column.
        var condition = new ConditionalModel { FieldName = "Id", ConditionalType = ConditionalType.In, FieldValue = string.Join(",", input.Ids) };
        var billRows = await BarcodeRep.Context.Queryable<dynamic>().AS(model.BillDataQuery.TableName).Where([condition]).ToListAsync();
        // This produces one BarBarcode per bill row found, so an Id with no row yields nothing.
        return billRows.Select(row =>
        {
            var barcode = new BarBarcode();
            NewBarcodeMapping(modelKey, new Dictionary<string, object>((IDictionary<string, object>)row, StringComparer.OrdinalIgnoreCase), barcode);
            return barcode;
        }).ToList();
    }

    public virtual Task<long> Build(string modelKey, BarModelBuildInput input)
    {
        // The build service is looked up by name, e.g. modelKey "Sample" gives
        // "BdBarcodeFuncKey:Sample", so each model needs a registration under its own name.
        var buildService = ServiceProvider.GetService<INamedServiceProvider<BdBaseBarcodeBuildService>>()
            .GetRequiredService<ITransient>($"BdBarcodeFuncKey:{modelKey}");
        // Build runs synchronously, and its result is wrapped in a completed task.
        return Task.FromResult(buildService.Build(modelKey, input.ComboIds));
    }

    public virtual Task UpdatePrintedQty(BarModelUpdatePrintedQtyInput input)
    {
        // The increment runs in SQL, so each call adds one to every listed barcode without reading
        // the old count, e.g. 2 becomes 3.
        return BarcodeRep.Context.Updateable<BdBarcode>().SetColumns(u => u.PrintedQty == u.PrintedQty + 1)
            .Where(u => input.Ids.Contains(u.Id)).ExecuteCommandAsync();
    }

    public virtual Task Disuse(BarModelDisuseInput input)
    {
        // This sets Disused whatever the current status is.
        return BarcodeRep.Context.Updateable<BdBarcode>().SetColumns(u => u.Status == BdBarcodeStatus.Disused)
            .Where(u => input.Ids.Contains(u.Id)).ExecuteCommandAsync();
    }

    /// <summary>
    /// 单据列表查询前：可调整查询参数
    /// </summary>
    protected virtual void BeforeBillPage(string modelKey, BarModelBillPageInput input, BarBillDataQueryParam queryParam)
    {
    }

    /// <summary>
    /// 条码列表查询前：按模型的已生成条码查询字段过滤
    /// </summary>
    protected virtual void BeforeBarcodePage(string modelKey, BarModelBarcodePageInput input, ISugarQueryable<dynamic> query)
    {
        var searchColumns = BarModelManageService.GetModel(modelKey).ModelSchema.BarcodeSearchColumns ?? [];
        // A null column list adds no filter. The value Where returns is discarded, so the filter
        // reaches the page query only because SqlSugar's Where adds it to the same query object.
        query.Where(LiteSearchColumn.ToConditionalModels(searchColumns, input.SearchValues));
    }

    /// <summary>
    /// 单据行映射为待生成条码：字段名取自模型参数
    /// </summary>
    protected virtual void NewBarcodeMapping(string modelKey, Dictionary<string, object> billRow, BarBarcode barcode)
    {
        var modelParams = BarModelManageService.GetModel(modelKey).ModelParams;
        // A null field name in the model params means no lookup is made, so that mapping falls to
        // null or its default.
        object Field(string fieldName) => fieldName == null ? null : billRow.GetValueOrDefault(fieldName);
        barcode.SrcBillId = Convert.ToInt64(billRow["Id"]);
        barcode.MaterialNumber = Field(modelParams.BillDataMaterialNumberFieldName)?.ToString();
        barcode.BillQty = Convert.ToDecimal(Field(modelParams.BillDataQtyFieldName) ?? 0m);
        // An absent quantity field gives BillQty 0. An absent per-barcode field gives
        // DefaultPerBarcodeQty, e.g. with no PerBarcodeQtyFieldName and a default of 50, Qty is
        // 50.
        barcode.Qty = Convert.ToDecimal(Field(modelParams.PerBarcodeQtyFieldName) ?? modelParams.DefaultPerBarcodeQty);
        barcode.BarcodeType = modelParams.DefaultBarcodeType;
        barcode.OrgNumber = Field(modelParams.CloudOrgNumberFieldName)?.ToString();
    }
}
