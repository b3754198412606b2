/*
 * Exposes the barcode model endpoints, each keyed by modelKey. GetBarModelService asks
 * BarModelManageService for the model, which is cached after the first database load. It then
 * takes the model's ModelServiceName to pick a named IBarModelService, and each list, generate,
 * build, print-count or void request is passed to that service. The schema and params endpoints
 * read the model directly without resolving a service.
 */
using Admin.NET.Core;
using Furion.DatabaseAccessor;
using Furion.DependencyInjection;
using Microsoft.AspNetCore.Mvc;
using Furion.DynamicApiController;
using Lanvirex.Application.Erp.Barcode.Dto;
using Lanvirex.Core.Entity;

namespace Lanvirex.Application.Model;

/// <summary>
/// 条码模型 Api 控制器
/// </summary>
[ApiDescriptionSettings(new[] { "默认业务分组" }, Name = "BarModel", Order = 100)]
public class BarModelController : IDynamicApiController
{
    private IServiceProvider ServiceProvider { get; }
    private BarModelManageService BarModelManageService { get; }
    protected INamedServiceProvider<IBarModelService> BarModelServicesProvider { get; }

    // Both helpers come from the request's provider; BarModelManageService keeps its model cache
    // in a static field, so it is shared across instances.
    public BarModelController(IServiceProvider serviceProvider)
    {
        ServiceProvider = serviceProvider;
        BarModelManageService = ServiceProvider.GetService<BarModelManageService>();
        BarModelServicesProvider = ServiceProvider.GetService<INamedServiceProvider<IBarModelService>>();
    }

    private IBarModelService GetBarModelService(string modelKey)
    {
        // An unknown modelKey makes GetModel throw business error BarModel1002, and an invalid
        // stored JSON configuration makes it throw BarModel1003.
        var barModel = BarModelManageService.GetModel(modelKey);
        // The ModelServiceName stored in the model configuration must equal a registered service
        // name, for example "BarcodeQueryService" from that class's Injection attribute.
        return BarModelServicesProvider.GetRequiredService<ITransient>(barModel.ModelServiceName);
    }

    #region 条码模型基本信息

    /// <summary>
    /// 获取条码模型的字段架构
    /// </summary>
    /// <param name="modelKey"></param>
    /// <returns></returns>
    [HttpGet("getModelSchema")]
    public BarModelSchema GetModelSchema(string modelKey)
    {
        // The response is taken from the cached model, so a configuration change in the database
        // shows only once the cache entry is replaced or removed.
        return BarModelManageService.GetModel(modelKey).ModelSchema;
    }

    /// <summary>
    /// 获取条码模型的参数设置
    /// </summary>
    /// <param name="modelKey"></param>
    /// <returns></returns>
    [HttpGet("getModelParams")]
    public BarModelParams GetModelParams(string modelKey)
    {
        return BarModelManageService.GetModel(modelKey).ModelParams;
    }

    #endregion

    #region 列表查询

    /// <summary>
    /// 单据列表查询
    /// </summary>
    /// <param name="modelKey"></param>
    /// <param name="input"></param>
    /// <returns></returns>
    [HttpPost("billPage")]
    public Task<SqlSugarPagedList<Dictionary<string, object>>> BillPage(string modelKey, [FromBody] BarModelBillPageInput input)
    {
        // modelKey is passed on as well, so one service class can serve several models.
        return GetBarModelService(modelKey).BillPage(modelKey, input);
    }

    /// <summary>
    /// 条码列表查询（已生成的条码列表）
    /// </summary>
    /// <param name="modelKey"></param>
    /// <param name="input"></param>
    /// <returns></returns>
    [HttpPost("barcodePage")]
    public Task<SqlSugarPagedList<Dictionary<string, object>>> BarcodePage(string modelKey, [FromBody] BarModelBarcodePageInput input)
    {
        return GetBarModelService(modelKey).BarcodePage(modelKey, input);
    }

    /// <summary>
    /// 生成条码（待打印条码列表）
    /// </summary>
    /// <param name="modelKey"></param>
    /// <param name="input"></param>
    /// <returns></returns>
    [HttpPost("newBarcode")]
    public Task<List<BarBarcode>> NewBarcode(string modelKey, [FromBody] ErpNewBarcodeInput input)
    {
        return GetBarModelService(modelKey).NewBarcode(modelKey, input);
    }

    #endregion

    #region 使用条码模型

    /// <summary>
    /// 构建条码
    /// </summary>
    /// <param name="modelKey"></param>
    /// <param name="input"></param>
    /// <returns></returns>
    [HttpPost("build")]
    [UnitOfWork]
    public Task<long> Build(string modelKey, BarModelBuildInput input)
    {
        // Runs inside a unit of work, so the database writes of the build are committed together
        // or rolled back if an exception escapes.
        return GetBarModelService(modelKey).Build(modelKey, input);
    }

    /// <summary>
    /// 更新打印数量
    /// </summary>
    /// <param name="modelKey"></param>
    /// <param name="input"></param>
    /// <returns></returns>
    [HttpPost("updatePrintedQty")]
    [UnitOfWork]
    public Task UpdatePrintedQty(string modelKey, BarModelUpdatePrintedQtyInput input)
    {
        // modelKey selects the service only; the service receives just the input.
        return GetBarModelService(modelKey).UpdatePrintedQty(input);
    }

    /// <summary>
    /// 作废条码
    /// </summary>
    /// <param name="modelKey"></param>
    /// <param name="input"></param>
    /// <returns></returns>
    [HttpPost("disuse")]
    [UnitOfWork]
    public Task Disuse(string modelKey, BarModelDisuseInput input)
    {
        // Like Build, the voiding runs in a unit of work, so a failure rolls back its database
        // changes.
        return GetBarModelService(modelKey).Disuse(input);
    }

    #endregion
}
