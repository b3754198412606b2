/*
 * Decides which columns of an entity can be listed and searched, and turns a chosen set of them
 * into raw SQL. DefaultQueryDefine treats the entity as table t0 and each one-to-one navigation
 * property as LEFT JOIN t1, t2 and so on. GetQueryColumnInfos maps field names to those columns,
 * and GetQueryable writes SELECT and JOIN text for just the columns passed in. LiteSearchColumn
 * turns user input into SqlSugar conditions keyed by the same field names.
 */
using System.Dynamic;

namespace Lanvirex.Application;

/// <summary>
/// 查询定义：实体的查询列，以及按这些列查询的数据源
/// </summary>
public interface IQueryDefine
{
    /// <summary>
    /// 查询列，键为列名（根表为属性名，关联表为导航属性名 + 属性名，例如 MaterialNumber）
    /// </summary>
    Dictionary<string, QueryColumnInfo> GetQueryColumnInfos(ISqlSugarClient context, Type entityType);

    /// <summary>
    /// 选出指定查询列的数据源
    /// </summary>
    ISugarQueryable<ExpandoObject> GetQueryable(ISqlSugarClient context, Type entityType, IEnumerable<QueryColumnInfo> columnInfos);
}

/// <summary>
/// 查询表：根表，或根表的一对一导航属性关联的表
/// </summary>
public class QueryTableInfo
{
    public Type EntityType { get; set; }
    public bool IsRootTable { get; set; }
    public string Alias { get; set; }

    /// <summary>
    /// 导航属性名（关联表）
    /// </summary>
    public string NavName { get; set; }

    /// <summary>
    /// 根表上关联此表主键的字段名（关联表）
    /// </summary>
    public string JoinColumnName { get; set; }
}

/// <summary>
/// 查询列
/// </summary>
public class QueryColumnInfo
{
    public string FieldName { get; set; }
    public QueryTableInfo TableInfo { get; set; }
    public EntityColumnInfo EntityColumnInfo { get; set; }
}

/// <summary>
/// 查询条件列
/// </summary>
public class LiteSearchColumn
{
    public string FieldName { get; set; }
    public DataQueryOp Op { get; set; }
    public InputCtrlType InputCtrl { get; set; }

    /// <summary>
    /// 按查询条件列和输入值生成查询条件：Like、Equals 取第一个值，Between 取起止两个值；没有值的列不参与查询
    /// </summary>
    public static List<IConditionalModel> ToConditionalModels(IEnumerable<LiteSearchColumn> columns, Dictionary<string, string[]> searchValues)
    {
        var models = new List<IConditionalModel>();
        if (columns == null || searchValues == null) return models;
        var values = new Dictionary<string, string[]>(searchValues, StringComparer.OrdinalIgnoreCase);
        foreach (var column in columns)
        {
            // A column is skipped when its key is missing or all its values are null or empty;
            // keys match ignoring case.
            if (!values.TryGetValue(column.FieldName, out var value) || value == null || value.All(string.IsNullOrEmpty)) continue;
            if (column.Op == DataQueryOp.Between)
            {
                // Either bound may be empty: 10 and 20 give >= 10 and <= 20, while an empty first
                // value and 20 give only <= 20.
                if (!string.IsNullOrEmpty(value[0]))
                    models.Add(new ConditionalModel { FieldName = column.FieldName, ConditionalType = ConditionalType.GreaterThanOrEqual, FieldValue = value[0] });
                if (value.Length > 1 && !string.IsNullOrEmpty(value[1]))
                    models.Add(new ConditionalModel { FieldName = column.FieldName, ConditionalType = ConditionalType.LessThanOrEqual, FieldValue = value[1] });
                continue;
            }

            // Every operator other than Like and Between, Equals included, becomes an equality
            // test on the first value.
            models.Add(new ConditionalModel
            {
                FieldName = column.FieldName,
                ConditionalType = column.Op == DataQueryOp.Like ? ConditionalType.Like : ConditionalType.Equal,
                FieldValue = value[0]
            });
        }

        return models;
    }
}

/// <summary>
/// 默认查询定义：根表左关联其一对一导航属性的表，关联表不含主键与导航属性
/// </summary>
public class DefaultQueryDefine : IQueryDefine
{
    protected virtual List<QueryTableInfo> GetQueryTableInfos(ISqlSugarClient context, Type entityType)
    {
        var tables = new List<QueryTableInfo> { new() { EntityType = entityType, IsRootTable = true, Alias = "t0" } };
        var entityInfo = context.EntityMaintenance.GetEntityInfo(entityType);
        // A property marked IsIgnore without Navigate, such as BdBarcode.BatchFile, gets no join.
        foreach (var column in entityInfo.Columns.Where(u => u.Navigat?.NavigatType == NavigateType.OneToOne))
        {
            // JoinColumnName is the database column of the root property named in Navigate, for
            // example MaterialId for Material.
            tables.Add(new QueryTableInfo
            {
                EntityType = column.PropertyInfo.PropertyType,
                Alias = "t" + tables.Count,
                NavName = column.PropertyName,
                JoinColumnName = entityInfo.Columns.First(u => u.PropertyName == column.Navigat.Name).DbColumnName
            });
        }

        return tables;
    }

    protected virtual List<EntityColumnInfo> GetQueryTableInfoEntityColumnInfos(ISqlSugarClient context, QueryTableInfo tableInfo)
    {
        // Joined tables drop their primary key, whose value the root's foreign key already holds.
        return context.EntityMaintenance.GetEntityInfo(tableInfo.EntityType).Columns
            .Where(u => !u.IsIgnore && u.Navigat == null && (tableInfo.IsRootTable || !u.IsPrimarykey)).ToList();
    }

    public Dictionary<string, QueryColumnInfo> GetQueryColumnInfos(ISqlSugarClient context, Type entityType)
    {
        var columnInfos = new Dictionary<string, QueryColumnInfo>(StringComparer.OrdinalIgnoreCase);
        foreach (var tableInfo in GetQueryTableInfos(context, entityType))
        foreach (var column in GetQueryTableInfoEntityColumnInfos(context, tableInfo))
        {
            var fieldName = tableInfo.IsRootTable ? column.PropertyName : tableInfo.NavName + column.PropertyName;
            // Number of navigation Material becomes MaterialNumber; TryAdd keeps the first entry
            // and the root table comes first, so a root property wins any name clash.
            columnInfos.TryAdd(fieldName, new QueryColumnInfo { FieldName = fieldName, TableInfo = tableInfo, EntityColumnInfo = column });
        }

        return columnInfos;
    }

    public ISugarQueryable<ExpandoObject> GetQueryable(ISqlSugarClient context, Type entityType, IEnumerable<QueryColumnInfo> columnInfos)
    {
        var columns = columnInfos.ToList();
        var sql = $"SELECT {string.Join(", ", columns.Select(u => $"{u.TableInfo.Alias}.{u.EntityColumnInfo.DbColumnName} AS {u.FieldName}"))}"
                  + $" FROM {context.EntityMaintenance.GetTableName(entityType)} t0";
        // Distinct compares by reference, so a table is joined once only when its columns share
        // the QueryTableInfo instances of one GetQueryColumnInfos call; tables with no selected
        // column are not joined.
        foreach (var tableInfo in columns.Select(u => u.TableInfo).Where(u => !u.IsRootTable).Distinct())
        {
            var joinEntityInfo = context.EntityMaintenance.GetEntityInfo(tableInfo.EntityType);
            var keyColumn = joinEntityInfo.Columns.First(u => u.IsPrimarykey).DbColumnName;
            // Id and MaterialNumber from BdBarcode give SELECT t0.Id AS Id, t1.Number AS
            // MaterialNumber FROM BdBarcode t0 LEFT JOIN BdMaterial t1 ON t0.MaterialId = t1.Id
            // with default column names; unmatched rows keep null joined fields.
            sql += $" LEFT JOIN {joinEntityInfo.DbTableName} {tableInfo.Alias} ON t0.{tableInfo.JoinColumnName} = {tableInfo.Alias}.{keyColumn}";
        }

        return context.SqlQueryable<ExpandoObject>(sql);
    }
}

/// <summary>
/// 生产单据查询定义：关联表只取编码、名称、规格和单据编号
/// </summary>
public class PrdBillQueryDefine : DefaultQueryDefine
{
    protected override List<EntityColumnInfo> GetQueryTableInfoEntityColumnInfos(ISqlSugarClient context, QueryTableInfo tableInfo)
    {
        var columns = base.GetQueryTableInfoEntityColumnInfos(context, tableInfo);
        if (tableInfo.IsRootTable) return columns;
        // Root columns stay as they are; joined tables keep only these four properties, giving
        // names such as MaterialSpecification or DispatchBillNo.
        return columns.Where(u => new[] { "Number", "Name", "Specification", "BillNo" }.Contains(u.PropertyName)).ToList();
    }
}
