/*
 * Adds the permission buttons for the quality-inspection bill menus when the database is being
 * initialised. AddQmCustomSeedData builds a service provider, stores the menu repository in the
 * static Rep, and returns early unless seeding is switched on. Otherwise AddFuncBtns walks
 * FuncKeyDics, finds each menu by Name, and hands every button key, caption and sort order to
 * CustomSeedDataSetup.CheckAndInsertBtnMenu. AddCustomSeedData is public but reads Rep, so it
 * works only after AddQmCustomSeedData has set it.
 */
using Admin.NET.Core;
using Mapster;
using Microsoft.Extensions.DependencyInjection;
using SqlSugar;

namespace Lanvirex.Application.SeedData;

/// <summary>
/// 自定义种子数据
/// </summary>
public static class QmCustomSeedDataSetup
{
    /// <summary>
    /// 菜单仓储
    /// </summary>
    private static SqlSugarRepository<SysMenu> Rep { get; set; }

    /// <summary>
    /// 添加自定义种子数据
    /// </summary>
    /// <param name="services"></param>
    public static void AddQmCustomSeedData(this IServiceCollection services)
    {
        // A provider is built from the collection while services are still being registered, so
        // the menu repository can be resolved before the application's own provider exists.
        using var serviceProvider = services.BuildServiceProvider();
        // Rep is static and holds this repository for AddFuncBtns; the provider is disposed when
        // the method returns.
        Rep = serviceProvider.GetService<SqlSugarRepository<SysMenu>>();

        // 判读开启库初始化才执行
        var dbOptions = App.GetOptions<DbConnectionOptions>().ConnectionConfigs.First(r => (r.ConfigId?.ToString() ?? "") == "1300000000001");
        // A missing key becomes an empty string, which TryParse rejects, leaving initDbOnly false;
        // only text that parses as true turns it on. The lookup on the line above uses First, so
        // startup throws if no connection config has that id.
        bool.TryParse(App.Configuration["InitDbOnly"] ?? "", out var initDbOnly);
        // Seeding runs when either the connection's EnableInitDb setting or the InitDbOnly
        // configuration flag is true, and is skipped only when both are false.
        if (!dbOptions.DbSettings.EnableInitDb && !initDbOnly)
            return;

        // 追加自定义种子数据
        AddCustomSeedData(serviceProvider);
    }

    /// <summary>
    /// 添加自定义种子数据
    /// </summary>
    /// <param name="serviceProvider"></param>
    public static void AddCustomSeedData(IServiceProvider serviceProvider)
    {
        // Button seeding is the only step here, so adding another kind of seed data means adding a
        // call in this method.
        AddFuncBtns(serviceProvider);
    }

    /// <summary>
    /// 添加菜单按钮
    /// </summary>
    /// <param name="serviceProvider"></param>
    private static void AddFuncBtns(IServiceProvider serviceProvider)
    {
        // Each outer key is matched against a menu Name, and its inner dictionary lists that
        // menu's buttons as permission key and caption.
        foreach (var pair in FuncKeyDics)
        {
            // The entity name is used twice: as the menu Name to look up and as the path prefix
            // for short button keys.
            var entityName = pair.Key;

            // 获取实体（单据）菜单
            var menu = Rep.GetFirst(r => r.Name == entityName);
            // A bill whose menu has not been seeded is skipped without an error, so none of its
            // buttons are added.
            if (menu == null)
                continue;

            // 新增菜单按钮
            var btnOrder = 0;
            // Buttons are numbered in the inner dictionary's enumeration order, so moving an entry
            // changes the sort order of the entries after it.
            foreach (var btnParam in pair.Value)
            {
                // The counter restarts for each menu. For qmInspectItem, page gets 100, new gets
                // 200, and export, the tenth entry, gets 1000.
                btnOrder++;
                // A key that already holds a '/' is used as written. For example,
                // "qmInspectProduct|qmInspect/page" keeps its own prefix, while qmInspectItem's
                // "page" becomes "qmInspectItem/page". The parent is the matched menu's Id.
                CustomSeedDataSetup.CheckAndInsertBtnMenu(
                    btnParam.Key.Contains('/') ? btnParam.Key : entityName + "/" + btnParam.Key, // 前缀key已经包含了路径前缀，不需要重复处理前缀
                    menu.Id,
                    btnParam.Value,
                    btnOrder * 100
                );
            }
        }
    }

    /// <summary>
    /// 基本单据功能按钮
    /// </summary>
    public static readonly Dictionary<string, string> BaseBillKeys = new Dictionary<string, string>
    {
        {"page", "查询"},
        {"new", "新增"},
        {"edit", "编辑"},
        {"delete", "删除"},
        {"audit", "审核"},
        {"unAudit", "反审核"},
        {"print", "打印"},
        {"printManage", "打印管理"},
        {"import", "导入"},
        {"export", "导出"},
        {"cancel", "作废"}
    };

    /// <summary>
    /// 相关功能菜单
    /// </summary>
    /// <remarks>
    /// <para>注意事项</para>
    /// <list type="number">
    /// <item><description>前缀key部分必须，后续为单据的菜单权限字典</description></item>
    /// <item><description>前缀key部分有两种：1，表名，如“stkInNotice”；2，表名+代码（数据库Code字段，用“|”分割），若代码部分的菜单存在按钮，则添加如入库条码手动处理“qmInspectProduct|qmInspect|qmInspectProductBar/print”的单据名和编码和表名就必须在一起；</description></item>
    /// <item><description>单据名的功能权限标识key，必须根据与前端的约定来设计</description></item>
    /// </list>
    /// </remarks>
    private static readonly Dictionary<string, Dictionary<string, string>> FuncKeyDics = new Dictionary<string, Dictionary<string, string>>
    {
        {
            "qmInspectItem", new Dictionary<string, string> {
                {"page", "查询"},
                {"new", "新增"},
                {"edit", "编辑"},
                {"delete", "删除"},
                {"forbid", "禁用"},
                {"enable", "启用"},
                {"print", "打印"},
                {"printManage", "打印管理"},
                {"import", "导入"},
                {"export", "导出"}
            }
        },
        {
            "qmInspectProduct", new Dictionary<string, string> {
                {"qmInspectProduct|qmInspect/page", "查询"},
                {"qmInspectProduct|qmInspect/edit", "编辑"},
                {"qmInspectProduct|qmInspect/delete", "删除"},
                {"qmInspectProduct|qmInspect/audit", "审核"},
                {"qmInspectProduct|qmInspect/unAudit", "反审核"},
                {"qmInspectProduct|qmInspect/print", "打印"},
                {"qmInspectProduct|qmInspect/printManage", "打印管理"},
                {"qmInspectProduct|qmInspect/export", "导出"},
                {"qmInspectProduct|qmInspect/barcodeMake", "条码制作"},
                {"qmInspectProduct|qmInspect/barcodeQuery", "条码查询"},
                {"qmInspectProduct|qmInspect|bdBarcode/print", "条码打印"},
                {"qmInspectProduct|qmInspect|bdBarcode/printManage", "条码打印管理"},
                {"qmInspectProduct|qmInspect|bdBarcode/disuse", "条码作废"},
                {"qmInspectProduct|qmInspect|bdBarcode/export", "条码导出"},
            }
        },
        {
            "qmInspectReceive", new Dictionary<string, string> {
                {"qmInspectReceive|qmInspect/page", "查询"},
                {"qmInspectReceive|qmInspect/edit", "编辑"},
                {"qmInspectReceive|qmInspect/delete", "删除"},
                {"qmInspectReceive|qmInspect/audit", "审核"},
                {"qmInspectReceive|qmInspect/unAudit", "反审核"},
                {"qmInspectReceive|qmInspect/print", "打印"},
                {"qmInspectReceive|qmInspect/printManage", "打印管理"},
                {"qmInspectReceive|qmInspect/export", "导出"},
                {"qmInspectReceive|qmInspect/barcodeMake", "条码制作"},
                {"qmInspectReceive|qmInspect/barcodeQuery", "条码查询"},
                {"qmInspectReceive|qmInspect|bdBarcode/print", "条码打印"},
                {"qmInspectReceive|qmInspect|bdBarcode/printManage", "条码打印管理"},
                {"qmInspectReceive|qmInspect|bdBarcode/disuse", "条码作废"},
                {"qmInspectReceive|qmInspect|bdBarcode/export", "条码导出"},
            }
        },
        {
            "qmInspectFirstArticle", new Dictionary<string, string> {
                {"qmInspectFirstArticle|qmInspect/page", "查询"},
                {"qmInspectFirstArticle|qmInspect/edit", "编辑"},
                {"qmInspectFirstArticle|qmInspect/delete", "删除"},
                {"qmInspectFirstArticle|qmInspect/audit", "审核"},
                {"qmInspectFirstArticle|qmInspect/unAudit", "反审核"},
                {"qmInspectFirstArticle|qmInspect/print", "打印"},
                {"qmInspectFirstArticle|qmInspect/printManage", "打印管理"},
                {"qmInspectFirstArticle|qmInspect/export", "导出"}
            }
        },
        {
            "qmInspectInProcess", new Dictionary<string, string> {
                {"qmInspectInProcess|qmInspect/page", "查询"},
                {"qmInspectInProcess|qmInspect/edit", "编辑"},
                {"qmInspectInProcess|qmInspect/delete", "删除"},
                {"qmInspectInProcess|qmInspect/audit", "审核"},
                {"qmInspectInProcess|qmInspect/unAudit", "反审核"},
                {"qmInspectInProcess|qmInspect/print", "打印"},
                {"qmInspectInProcess|qmInspect/printManage", "打印管理"},
                {"qmInspectInProcess|qmInspect/export", "导出"}
            }
        },
        {
            "qmInspectShipment", new Dictionary<string, string> {
                {"qmInspectShipment|qmInspect/page", "查询"},
                {"qmInspectShipment|qmInspect/edit", "编辑"},
                {"qmInspectShipment|qmInspect/delete", "删除"},
                {"qmInspectShipment|qmInspect/audit", "审核"},
                {"qmInspectShipment|qmInspect/unAudit", "反审核"},
                {"qmInspectShipment|qmInspect/print", "打印"},
                {"qmInspectShipment|qmInspect/printManage", "打印管理"},
                {"qmInspectShipment|qmInspect/export", "导出"},
            }
        }
    };
}
