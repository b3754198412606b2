/*
 * These are reflection helpers driven by Navigate attributes. IncludeNavCol turns each navigation
 * property, and optionally each of its target's, into an Includes call. The entry helpers walk
 * only OneToMany properties level by level, giving each child the owner's primary key. Deletes
 * read child keys first, so grandchildren go before their parents. Nothing here opens a
 * transaction; a caller wanting all levels saved together must supply one.
 */
using System.Collections;
using System.Linq.Expressions;
using System.Reflection;

namespace Lanvirex.Core.Extension;

/// <summary>
/// SqlSugar 扩展：导航属性的加载与分录的保存
/// </summary>
public static class SqlSugarExtension
{
    /// <summary>
    /// 加载实体的全部导航属性；isIncludeSecondLayer 时连同导航实体自己的导航属性一起加载
    /// </summary>
    public static ISugarQueryable<T> IncludeNavCol<T>(this ISugarQueryable<T> query, bool isIncludeSecondLayer)
    {
        foreach (var nav in GetNavProperties(typeof(T)))
        {
            // For QmInspect with the second layer, Entries yields [DefectEntries], which adds the
            // path Entries then DefectEntries. A target without navigation properties yields an
            // empty list and falls back to a one-level include.
            var subNavs = isIncludeSecondLayer ? GetNavProperties(GetNavEntityType(nav)).ToList() : [];
            if (subNavs.Count == 0) query = Include(query, nav);
            foreach (var subNav in subNavs) query = Include(query, nav, subNav);
        }

        return query;
    }

    /// <summary>
    /// 分页查询，每行转为字段名到值的字典
    /// </summary>
    public static async Task<SqlSugarPagedList<Dictionary<string, object>>> ToDictionaryPagedListAsync<T>(this ISugarQueryable<T> query, int page, int pageSize)
    {
        var list = await query.ToPagedListAsync(page, pageSize);
        // The cast needs each row to be an IDictionary<string, object>. The copy ignores case, so
        // a lookup of "id" finds a column named "Id".
        return new SqlSugarPagedList<Dictionary<string, object>>
        {
            Page = list.Page,
            PageSize = list.PageSize,
            Total = list.Total,
            TotalPages = list.TotalPages,
            Items = list.Items.Select(u => new Dictionary<string, object>((IDictionary<string, object>)u, StringComparer.OrdinalIgnoreCase)).ToList()
        };
    }

    /// <summary>
    /// 插入实体的一对多分录（逐层），分录的关联字段取上级主键，主键为 0 时生成新 Id
    /// </summary>
    public static async Task InsertEntriesAsync(this ISqlSugarClient db, object owner)
    {
        foreach (var nav in GetEntryNavProperties(owner.GetType()))
            await InsertEntriesAsync(db, owner, nav);
    }

    /// <summary>
    /// 以新的分录替换实体的一对多分录；分录属性为 null 时保留原分录
    /// </summary>
    public static async Task ReplaceEntriesAsync(this ISqlSugarClient db, object owner)
    {
        // A null list keeps its rows untouched. An empty list passes this filter, so its old rows
        // are deleted and nothing is inserted.
        foreach (var nav in GetEntryNavProperties(owner.GetType()).Where(u => u.GetValue(owner) != null))
        {
            // The owner's primary key must already be set. Deleting first keeps old rows from
            // staying beside the new ones under the same link.
            await DeleteEntriesAsync(db, nav, GetPrimaryKey(db, owner.GetType()).GetValue(owner));
            await InsertEntriesAsync(db, owner, nav);
        }
    }

    /// <summary>
    /// 删除实体的一对多分录（逐层）
    /// </summary>
    public static async Task DeleteEntriesAsync(this ISqlSugarClient db, Type ownerType, object ownerKey)
    {
        foreach (var nav in GetEntryNavProperties(ownerType))
            await DeleteEntriesAsync(db, nav, ownerKey);
    }

    private static async Task InsertEntriesAsync(ISqlSugarClient db, object owner, PropertyInfo nav)
    {
        if (nav.GetValue(owner) is not IList { Count: > 0 } entries) return;
        var entryType = GetNavEntityType(nav);
        var ownerKey = GetPrimaryKey(db, owner.GetType()).GetValue(owner);
        // The attribute's Name is the child's link property, e.g. RelEntryId for
        // QmInspectEntry.DefectEntries.
        var foreignKey = entryType.GetProperty(nav.GetCustomAttribute<Navigate>()!.Name)!;
        var entryKey = GetPrimaryKey(db, entryType);
        foreach (var entry in entries)
        {
            foreignKey.SetValue(entry, ownerKey);
            // Only a boxed long 0 counts as unset. The key is assigned before the insert so the
            // recursive call below can pass it on as the next owner key.
            if (entryKey.GetValue(entry) is 0L) entryKey.SetValue(entry, YitIdHelper.NextId());
        }

        await db.InsertableByObject(entries).ExecuteCommandAsync();
        foreach (var entry in entries)
            await db.InsertEntriesAsync(entry);
    }

    private static async Task DeleteEntriesAsync(ISqlSugarClient db, PropertyInfo nav, object ownerKey)
    {
        var entryType = GetNavEntityType(nav);
        var entityInfo = db.EntityMaintenance.GetEntityInfo(entryType);
        var keyColumn = entityInfo.Columns.First(u => u.IsPrimarykey).DbColumnName;
        var foreignColumn = entityInfo.Columns.First(u => u.PropertyName == nav.GetCustomAttribute<Navigate>()!.Name).DbColumnName;
        var where = $"{foreignColumn} = @ownerKey";
        // Child keys are read, as long, only when the child type has OneToMany properties of its
        // own. Each key then removes its grandchildren before this level's DELETE.
        if (GetEntryNavProperties(entryType).Any())
        {
            var entryKeys = await db.Ado.SqlQueryAsync<long>($"SELECT {keyColumn} FROM {entityInfo.DbTableName} WHERE {where}", new { ownerKey });
            foreach (var entryKey in entryKeys)
                await db.DeleteEntriesAsync(entryType, entryKey);
        }

        await db.Ado.ExecuteCommandAsync($"DELETE FROM {entityInfo.DbTableName} WHERE {where}", new { ownerKey });
    }

    private static IEnumerable<PropertyInfo> GetNavProperties(Type type)
    {
        return type.GetProperties().Where(u => u.IsDefined(typeof(Navigate), true));
    }

    private static IEnumerable<PropertyInfo> GetEntryNavProperties(Type type)
    {
        return GetNavProperties(type).Where(u => u.GetCustomAttribute<Navigate>()!.NavigatType == NavigateType.OneToMany);
    }

    private static Type GetNavEntityType(PropertyInfo nav)
    {
        return nav.PropertyType.IsGenericType ? nav.PropertyType.GetGenericArguments()[0] : nav.PropertyType;
    }

    private static PropertyInfo GetPrimaryKey(ISqlSugarClient db, Type type)
    {
        return db.EntityMaintenance.GetEntityInfo(type).Columns.First(u => u.IsPrimarykey).PropertyInfo;
    }

    /// <summary>
    /// 以导航属性路径调用 SqlSugar 的 Includes，按路径每一层是否为集合选择重载
    /// </summary>
    private static ISugarQueryable<T> Include<T>(ISugarQueryable<T> query, params PropertyInfo[] path)
    {
        var ownerType = typeof(T);
        var lambdas = new List<object>();
        foreach (var nav in path)
        {
            // Each level gets its own lambda over the previous level's target, e.g. x => x.Entries
            // over QmInspect, then y => y.DefectEntries over QmInspectEntry.
            var parameter = Expression.Parameter(ownerType);
            lambdas.Add(Expression.Lambda(Expression.Property(parameter, nav), parameter));
            ownerType = GetNavEntityType(nav);
        }

        // This picks the Includes overload with one parameter per level. Each
        // Expression<Func<TOwner, TReturn>> must have a generic TReturn exactly where the
        // navigation property is a list. The overload's type arguments are then bound to each
        // level's target type.
        var method = typeof(ISugarQueryable<T>).GetMethods().First(m => m.Name == "Includes"
            && m.GetParameters().Length == path.Length
            && m.GetParameters().Select((p, i) => p.ParameterType.GetGenericArguments()[0].GetGenericArguments()[1].IsGenericType == path[i].PropertyType.IsGenericType).All(u => u));
        return (ISugarQueryable<T>)method.MakeGenericMethod(path.Select(GetNavEntityType).ToArray()).Invoke(query, lambdas.ToArray());
    }
}
