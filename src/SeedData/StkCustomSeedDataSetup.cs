/*
 * Adds the permission buttons for the barcode, container and stock bill menus when the database is
 * being initialised. AddStkCustomSeedData builds a provider, stores the menu repository in the
 * static Rep, and returns unless seeding is switched on. AddFuncBtns then walks FuncKeyDics, looks
 * up each menu by Name, and passes each button's key, parent id, caption and sort order to
 * CustomSeedDataSetup.CheckAndInsertBtnMenu. Many bill entries start as a copy of BaseBillKeys and
 * add their own extra buttons. AddCustomSeedData depends on Rep, so it must run after
 * AddStkCustomSeedData has assigned it.
 */
using Admin.NET.Core;
using Mapster;
using Microsoft.Extensions.DependencyInjection;
using SqlSugar;

namespace Lanvirex.Application.SeedData;

/// <summary>
/// 自定义种子数据
/// </summary>
public static class StkCustomSeedDataSetup
{
    /// <summary>
    /// 菜单仓储
    /// </summary>
    private static SqlSugarRepository<SysMenu> Rep { get; set; }

    /// <summary>
    /// 添加自定义种子数据
    /// </summary>
    /// <param name="services"></param>
    public static void AddStkCustomSeedData(this IServiceCollection services)
    {
        // The provider is built from the collection during registration so the menu repository can
        // be resolved before the application's provider is ready.
        using var serviceProvider = services.BuildServiceProvider();
        // Rep is a static shared by every method of this class, which AddFuncBtns needs; the
        // provider is disposed when this call returns.
        Rep = serviceProvider.GetService<SqlSugarRepository<SysMenu>>();

        // 判读开启库初始化才执行
        var dbOptions = App.GetOptions<DbConnectionOptions>().ConnectionConfigs.First(r => (r.ConfigId?.ToString() ?? "") == "1300000000001");
        // A missing InitDbOnly key becomes an empty string, which TryParse rejects, leaving the
        // flag false. The First lookup on the line above throws if no connection config carries
        // that id.
        bool.TryParse(App.Configuration["InitDbOnly"] ?? "", out var initDbOnly);
        // Buttons are seeded when either EnableInitDb or InitDbOnly is true. When both are false
        // the method returns without touching the menus.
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
        // Button seeding is the only seed step in this class.
        AddFuncBtns(serviceProvider);
    }

    /// <summary>
    /// 添加菜单按钮
    /// </summary>
    /// <param name="serviceProvider"></param>
    private static void AddFuncBtns(IServiceProvider serviceProvider)
    {
        // FuncKeyDics can copy BaseBillKeys only because BaseBillKeys is declared above it. Static
        // field initialisers run in textual order, so swapping the two fields would hand a null to
        // the Dictionary copy constructor and make the type fail to initialise. Each copy also
        // uses Add for its extra entries, so an extra key that repeats a base key, such as
        // "cancel", would throw when the class loads.
        foreach (var pair in FuncKeyDics)
        {
            // The outer key serves both as the menu Name to look up and as the prefix for keys
            // without a path.
            var entityName = pair.Key;

            // 获取实体（单据）菜单
            var menu = Rep.GetFirst(r => r.Name == entityName);
            // An entity whose menu row does not exist is skipped silently, so its buttons are not
            // created.
            if (menu == null)
                continue;

            // 新增菜单按钮
            var btnOrder = 0;
            // Sort values follow this dictionary's enumeration order. For stkInNotice, the 11
            // copied base keys plus 7 extras give values from 100 up to 1800.
            foreach (var btnParam in pair.Value)
            {
                // The counter is local to each menu, so every menu's first button gets 100.
                btnOrder++;
                // A key containing '/' is passed unchanged. For example,
                // "stkInNotice|bdBarcode/print" stays as it is, while "barcodeMake" under
                // stkInNotice becomes "stkInNotice/barcodeMake". The remaining arguments are the
                // found menu's Id, the caption and the computed order.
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
            "bdBarcode", new Dictionary<string, string> {
                {"page", "查询"},
                {"print", "打印"},
                {"printManage", "打印管理"},
                {"disuse", "作废"},
                {"export", "导出"}
            }
        },
        {
            "bdBarcodeLog", new Dictionary<string, string> {
                {"page", "查询"},
                {"export", "导出"}
            }
        },
        {
            "bdBatchFile", new Dictionary<string, string> {
                {"page", "查询"},
                {"new", "新增"},
                {"print", "打印"},
                {"printManage", "打印管理"},
                {"import", "导入"},
                {"export", "导出"}
            }
        },
        {
            // 库存容器单：基础资料
            "bdContainer", new Dictionary<string, string> {
                {"page", "查询"},
                {"new", "新增"},
                {"print", "打印"},
                {"printManage", "打印管理"},
                {"disuse", "作废"},
                {"import", "导入"},
                {"export", "导出"},
                {"manualUpdateStatus", "手动更新状态"}
            }
        },
        {
            "bdContainerLog", new Dictionary<string, string> {
                {"page", "查询"},
                {"export", "导出"}
            }
        },
        {
            "stkInNotice", new Dictionary<string, string>(BaseBillKeys) {
                // 入库通知单
                {"barcodeMake", "条码制作"},
                {"barcodeQuery", "条码查询"},
                {"stkInNotice|bdBarcode/print", "条码打印"},
                {"stkInNotice|bdBarcode/printManage", "条码打印管理"},
                {"stkInNotice|bdBarcode/disuse", "条码作废"},
                {"stkInNotice|bdBarcode/export", "条码导出"},
                {"pull", "拉取"},
            }
        },
        {
            // 收料通知单
            "stkReceive", new Dictionary<string, string>(BaseBillKeys) {
                {"allocate", "分配"},
                {"cancelAllocate", "取消分配"},
                {"push", "推送"},
                {"resetPush", "重置推送"},
            }
        },
        {
            // 入库单
            "stkInStock", new Dictionary<string, string>(BaseBillKeys) {
                {"return", "退货退料"},
                {"push", "推送"},
                {"resetPush", "重置推送"},
            }
        },
        {
            // 出库通知单
            "stkOutNotice", new Dictionary<string, string>(BaseBillKeys) {
                {"allocate", "分配"},
                {"cancelAllocate", "取消分配"},
                {"manualClose", "手动关闭"},
                {"barcodeMake", "条码制作"},
                {"barcodeQuery", "条码查询"},
                {"stkOutNotice|bdBarcode/print", "条码打印"},
                {"stkOutNotice|bdBarcode/printManage", "条码打印管理"},
                {"stkOutNotice|bdBarcode/disuse", "条码作废"},
                {"stkOutNotice|bdBarcode/export", "条码导出"},
                {"pull", "拉取"},
            }
        },
        {
            // 出库单
            "stkOutStock", new Dictionary<string, string>(BaseBillKeys) {
                {"ship", "发运"},
                {"cancelShip", "取消发运"},
                {"return", "退货退料"},
                {"push", "推送"},
                {"resetPush", "重置推送"},
            }
        },
        {
            // 调拨通知单
            "stkTransferNotice", new Dictionary<string, string>(BaseBillKeys) {
                {"allocate", "分配"},
                {"cancelAllocate", "取消分配"},
                {"pull", "拉取"},
            }
        },
        {
            // 调拨单
            "stkTransfer", new Dictionary<string, string>(BaseBillKeys) {
                {"push", "推送"},
                {"resetPush", "重置推送"},
            }
        },
        {
            // 库存调整单
            "stkAdjustment", new Dictionary<string, string>(BaseBillKeys) {
                {"push", "推送"},
                {"resetPush", "重置推送"},
                {"initImport", "期初导入"},
            }
        },
        {
            // 批号调整单
            "stkBatchAdjust", new Dictionary<string, string>(BaseBillKeys)
        },
        {
            // 库存所有权转换单
            "stkOwnerTransfer", new Dictionary<string, string>(BaseBillKeys)
        },
        {
            // 库存冻结单
            "stkFreeze", new Dictionary<string, string>(BaseBillKeys) {
                {"unFreeze", "库存解冻"},
            }
        },
        {
            // 任务单
            "stkTask", new Dictionary<string, string> {
                {"page", "查询"},
                {"print", "打印"},
                {"printManage", "打印管理"},
                {"export", "导出"},
                {"setBatchNoReplace", "设置为允许更换批号"},
                {"manualClose", "手动关闭"},
                {"cancelAllocate", "取消分配"},
                {"taskHandle", "任务处理"}
            }
        },
        {
            // 盘点单
            "stkStockCount", new Dictionary<string, string> {
                {"page", "查询"},
                {"new", "新增"},
                {"edit", "编辑"},
                {"delete", "删除"},
                {"audit", "审核"},
                {"unAudit", "反审核"},
                {"print", "打印"},
                {"printManage", "打印管理"},
                {"export", "导出"},
                {"countInput", "盘点录入"},
                {"finish", "盘点结束"},
                {"unFinish", "反盘点结束"},
            }
        },
        {
            // 出库分配策略
            "stkAllocatePolicy", new Dictionary<string, string> {
                {"page", "查询"},
                {"new", "新增"},
                {"edit", "编辑"},
                {"delete", "删除"},
                {"forbid", "禁用"},
                {"enable", "启用"}
            }
        },
        {
            // 出库分配规则
            "stkAllocateRule", new Dictionary<string, string> {
                {"page", "查询"},
                {"new", "新增"},
                {"edit", "编辑"},
                {"delete", "删除"},
                {"forbid", "禁用"},
                {"enable", "启用"}
            }
        },
        {
            // 库存事务类型
            "stkBillType", new Dictionary<string, string> {
                {"page", "查询"},
                {"new", "新增"},
                {"edit", "编辑"},
                {"delete", "删除"},
                {"forbid", "禁用"},
                {"enable", "启用"},
                {"import", "导入"}
            }
        },
        {
            // 现存量
            "stkInventory", new Dictionary<string, string> {
                {"page", "查询"},
                {"export", "导出"},
                {"barcodeMake", "条码制作"},
                {"barcodeQuery", "条码查询"},
                {"stkInventory|bdBarcode/print", "条码打印"},
                {"stkInventory|bdBarcode/printManage", "条码打印管理"},
                {"stkInventory|bdBarcode/disuse", "条码作废"},
                {"stkInventory|bdBarcode/export", "条码导出"},
                {"freeze", "库存冻结"}
            }
        },
        {
            "stkInventoryLockLog", new Dictionary<string, string> {
                {"page", "查询"},
                {"export", "导出"}
            }
        },
        {
            "stkInventoryLog", new Dictionary<string, string> {
                {"page", "查询"},
                {"export", "导出"}
            }
        },
        {
            "stkInventoryPreInLog", new Dictionary<string, string> {
                {"page", "查询"},
                {"export", "导出"}
            }
        },
        {
            "stkInventoryFreezeLog", new Dictionary<string, string> {
                {"page", "查询"},
                {"export", "导出"}
            }
        }
    };
}
