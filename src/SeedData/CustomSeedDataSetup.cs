/*
 * This seed-data helper adds a button menu under a parent, once per permission.
 */
using Admin.NET.Core;
using SqlSugar;

namespace Lanvirex.Application.SeedData;

/// <summary>
/// 自定义种子数据公共方法
/// </summary>
public static class CustomSeedDataSetup
{
    /// <summary>
    /// 新增菜单按钮：上级菜单下已有该权限标识时跳过
    /// </summary>
    public static void CheckAndInsertBtnMenu(string permission, long parentId, string title, int orderNo)
    {
        var rep = App.GetService<SqlSugarRepository<SysMenu>>();
        // A rerun finds the same Pid and Permission and skips; the same permission under another
        // parent is still inserted.
        if (rep.IsAny(u => u.Pid == parentId && u.Permission == permission))
            return;

        rep.Insert(new SysMenu
        {
            Id = YitIdHelper.NextId(),
            Pid = parentId,
            Type = MenuTypeEnum.Btn,
            Title = title,
            Permission = permission,
            OrderNo = orderNo
        });
    }
}
