/*
 * Limits which columns joined tables contribute to quality bill queries. Root tables and unlisted
 * entity types keep the base behavior. Navigation columns are dropped, materials expose seven
 * listed properties, and auxiliary property values expose only Number and Name.
 */
using Lanvirex.Core.Entity;

namespace Lanvirex.Application;

public class QmBillQueryDefine : DefaultQueryDefine
{
    protected override List<EntityColumnInfo> GetQueryTableInfoEntityColumnInfos(ISqlSugarClient context,
        QueryTableInfo tableInfo)
    {
        var entityInfo = context.EntityMaintenance.GetEntityInfo(tableInfo.EntityType);
        if (tableInfo.IsRootTable) return base.GetQueryTableInfoEntityColumnInfos(context, tableInfo);
        // Navigation properties are excluded before the per-type whitelist is applied, so a
        // whitelisted name that is a navigation is still left out.
        var columns = entityInfo.Columns.Where(u => u.Navigat == null).ToList();
        if (tableInfo.EntityType == typeof(BdMaterial))
            return columns.Where(u => new[]
                    { "Number", "Name", "Specification", "IsBatchManage", "IsKfPeriod", "ExpPeriod", "ExpUnit" }
                .Contains(u.PropertyName)).ToList();
        if (tableInfo.EntityType == typeof(BdAuxPropValue))
            return columns.Where(u => new[]
                    { "Number", "Name" }
                .Contains(u.PropertyName)).ToList();

        return base.GetQueryTableInfoEntityColumnInfos(context, tableInfo);
    }
}
