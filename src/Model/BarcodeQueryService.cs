/*
 * A named barcode model service, resolved as "BarcodeQueryService" when a model's ModelServiceName
 * matches. Building barcodes, new-barcode mapping and the bill-list hook all throw
 * NotSupportedException. The barcode-list hook adds a brand filter on top of the base query.
 */
using Lanvirex.Core.Entity;
using Lanvirex.Core.Enum;
using Furion.DependencyInjection;

namespace Lanvirex.Application.Model;

/// <summary>
/// 条码查询服务
/// </summary>
[Injection(Named = "BarcodeQueryService")]
public class BarcodeQueryService : BarModelService
{
    /// <summary>
    /// ctor
    /// </summary>
    /// <param name="serviceProvider"></param>
    public BarcodeQueryService(IServiceProvider serviceProvider) : base(serviceProvider)
    {
    }

    /// <summary>
    /// 不支持
    /// </summary>
    /// <param name="modelKey"></param>
    /// <param name="input"></param>
    /// <returns></returns>
    /// <exception cref="NotSupportedException"></exception>
    public override Task<long> Build(string modelKey, BarModelBuildInput input)
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// 不支持
    /// </summary>
    /// <param name="modelKey"></param>
    /// <param name="billRow"></param>
    /// <param name="barcode"></param>
    /// <returns></returns>
    /// <exception cref="NotSupportedException"></exception>
    protected override void NewBarcodeMapping(string modelKey, Dictionary<string, object> billRow, BarBarcode barcode)
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// Throwing here makes a bill-list request that reaches this hook fail with
    /// NotSupportedException.
    /// </summary>
    protected override void BeforeBillPage(string modelKey, BarModelBillPageInput input, BarBillDataQueryParam queryParam)
    {
        throw new NotSupportedException();
    }

    /// <summary>
    /// When the brand filter is enabled, rows are limited to the current user's OrgNumber values.
    /// Each value is wrapped in quotes, with any single quote doubled, to form a SQL IN list. A
    /// user with no brands gets "-1" as the only value, so the list is never empty.
    /// </summary>
    protected override void BeforeBarcodePage(string modelKey, BarModelBarcodePageInput input, SqlSugar.ISugarQueryable<dynamic> query)
    {
        // The base filtering is applied first, and the brand condition is then added to the same
        // query.
        base.BeforeBarcodePage(modelKey, input, query);

        // 多品牌权限控制：【条码管理】需要根据多品牌权限控制
        if (BarcodeService.IsEnableCloudOrgFilter())
        {
            // 获取当前用户有权限的多品牌编码集合
            var userCloudOrgNumbers = BarcodeService.GetUserCloudOrgNumberByUserId();
            // 追加默认始终成立条件
            if (userCloudOrgNumbers.Count == 0) userCloudOrgNumbers.Add("-1");

            // 默认追加多品牌查询条件
            query.Where($"OrgNumber IN ({string.Join(",", userCloudOrgNumbers.Select(s => $"'{s?.Replace("'", "''")}'"))})");
        }
    }
}
