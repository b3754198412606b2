/*
 * Generic service for one entity type: Page lists rows as dictionaries through a query definition,
 * while Add, Update and Delete write the root row together with its entries. Subclasses change
 * behaviour through the virtual query-definition, default-column and hook methods, which the
 * public actions call at fixed points. The write actions run under [UnitOfWork], so the root and
 * entry writes of one request belong together.
 */
using Furion.DatabaseAccessor;
using Microsoft.AspNetCore.Mvc;

namespace Lanvirex.Application;

/// <summary>
/// 分页查询输入：SearchValues 以查询条件列名为键，Like、Equals 取第一个值，Between 取起止两个值
/// </summary>
public class LanvirexPageInput
{
    public int Page { get; set; } = 1;
    public int PageSize { get; set; } = 20;
    public Dictionary<string, string[]> SearchValues { get; set; }
}

/// <summary>
/// 业务服务基类：分页查询、新增、编辑、删除，以及各自的钩子
/// </summary>
public abstract class LanvirexBaseService<TEntity> where TEntity : EntityBase, new()
{
    protected IServiceProvider ServiceProvider { get; }
    protected SqlSugarRepository<TEntity> Rep { get; }

    protected LanvirexBaseService(IServiceProvider serviceProvider, SqlSugarRepository<TEntity> rep)
    {
        ServiceProvider = serviceProvider;
        Rep = rep;
    }

    protected virtual IQueryDefine GetQueryDefine()
    {
        return new DefaultQueryDefine();
    }

    /// <summary>
    /// 默认查询条件列
    /// </summary>
    protected virtual List<LiteSearchColumn> GetCustomQueryDefaultSearchColumns(IDictionary<string, QueryColumnInfo> columnInfos)
    {
        return [];
    }

    /// <summary>
    /// 默认列表字段
    /// </summary>
    protected virtual List<string> GetCustomQueryDefaultFieldNames(IDictionary<string, QueryColumnInfo> columnInfos)
    {
        // By default every query column, joined ones included, is listed.
        return columnInfos.Keys.ToList();
    }

    /// <summary>
    /// 分页查询：返回 Id 与默认列表字段，按默认查询条件列过滤
    /// </summary>
    [HttpPost("page")]
    public virtual Task<SqlSugarPagedList<Dictionary<string, object>>> Page(LanvirexPageInput input)
    {
        var queryDefine = GetQueryDefine();
        var columnInfos = queryDefine.GetQueryColumnInfos(Rep.Context, typeof(TEntity));
        var searchColumns = GetCustomQueryDefaultSearchColumns(columnInfos);
        // Id is put first, search fields are added, unknown names are dropped and duplicates are
        // removed ignoring case: defaults BillNo and id plus search field MaterialNumber give Id,
        // BillNo, MaterialNumber.
        var fieldNames = GetCustomQueryDefaultFieldNames(columnInfos).Concat(searchColumns.Select(u => u.FieldName)).Prepend(nameof(EntityBase.Id))
            .Where(columnInfos.ContainsKey).Distinct(StringComparer.OrdinalIgnoreCase);
        // Conditions refer to field names, which GetQueryable emits as the column aliases.
        return queryDefine.GetQueryable(Rep.Context, typeof(TEntity), fieldNames.Select(u => columnInfos[u]))
            .Where(LiteSearchColumn.ToConditionalModels(searchColumns, input.SearchValues))
            .ToDictionaryPagedListAsync(input.Page, input.PageSize);
    }

    [HttpPost("add")]
    [UnitOfWork]
    public virtual async Task<long> Add(TEntity input)
    {
        await AddAsync(input);
        return input.Id;
    }

    /// <summary>
    /// 新增实体及其分录
    /// </summary>
    [NonAction]
    public virtual async Task AddAsync(TEntity entity)
    {
        OnBeforeAdd(entity);
        // OnBeforeAdd runs first and sees Id 0 on new entities; a caller-supplied Id is kept.
        if (entity.Id == 0) entity.Id = YitIdHelper.NextId();
        await Rep.InsertAsync(entity);
        await Rep.Context.InsertEntriesAsync(entity);
    }

    [HttpPost("update")]
    [UnitOfWork]
    public virtual async Task Update(TEntity input)
    {
        OnBeforeUpdate(input);
        // CreateTime is excluded so an edit keeps the stored creation time; the entries are then
        // replaced.
        await Rep.Context.Updateable(input).IgnoreColumns(u => u.CreateTime).ExecuteCommandAsync();
        await Rep.Context.ReplaceEntriesAsync(input);
    }

    [HttpPost("delete")]
    [UnitOfWork]
    public virtual async Task Delete(IdsInput input)
    {
        foreach (var id in input.Ids)
        {
            // An unknown id throws, ending the loop instead of skipping that id.
            var entity = await Rep.GetFirstAsync(u => u.Id == id) ?? throw Oops.Oh(L.Text["数据Id: {0}不存在", id]);
            OnBeforeDelete(entity);
            await Rep.DeleteByIdAsync(id);
            await Rep.Context.DeleteEntriesAsync(typeof(TEntity), id);
            OnAfterDelete(entity);
        }
    }

    protected virtual void OnBeforeAdd(TEntity entity)
    {
    }

    protected virtual void OnBeforeUpdate(TEntity entity)
    {
    }

    protected virtual void OnBeforeDelete(TEntity entity)
    {
    }

    protected virtual void OnAfterDelete(TEntity entity)
    {
    }
}
