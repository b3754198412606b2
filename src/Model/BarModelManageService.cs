/*
 * Loads barcode model definitions and caches them. On a cache miss, GetModel reads the SysModelBar
 * row for the key, checks that its ModelContent is valid JSON, deserialises it into BarModel and
 * caches the result. The cache is a static ConcurrentDictionary, so every transient instance
 * shares it. Add, Update, Delete and Contain act on the cache only and never write to the
 * database.
 */
using Admin.NET.Core;
using Furion.JsonSerialization;
using Lanvirex.Core.Entity;
using System.Collections.Concurrent;
using Furion.FriendlyException;
using Lanvirex.Application.ErrorCodes;
using Furion.DependencyInjection;

namespace Lanvirex.Application.Model;

/// <summary>
/// 条码模型服务
/// </summary>
public class BarModelManageService : ITransient, IPrivateDependency
{
    private IServiceProvider ServiceProvider { get; }
    private SqlSugarRepository<SysModelBar> ModelBarRep { get; }

    /// <summary>
    /// 条码模型容器
    /// </summary>
    private static readonly IDictionary<string, IBarModel> Models = new ConcurrentDictionary<string, IBarModel>(StringComparer.CurrentCultureIgnoreCase);

    public BarModelManageService(IServiceProvider serviceProvider)
    {
        ServiceProvider = serviceProvider;
        ModelBarRep = ServiceProvider.GetService<SqlSugarRepository<SysModelBar>>();
    }

    /// <summary>
    /// 根据标识获取条码模型对象
    /// </summary>
    /// <param name="modelKey"></param>
    /// <returns></returns>
    public IBarModel GetModel(string modelKey)
    {
        // The cache ignores case using the current culture, so "A1" and "a1" share one entry,
        // while the database lookup below matches however the database compares text.
        if (Models.TryGetValue(modelKey, out var model))
            return model;

        var modelBar = ModelBarRep.GetFirst(u => u.ModelKey == modelKey);
        if (modelBar == null)
            throw Oops.Bah(BarErrorCode.BarModel1002, modelKey); // 条码模型不存在
        // Stored content that fails the JSON check raises BarModel1003 before deserialisation is
        // attempted.
        if (!JSON.IsValid(modelBar.ModelContent, false))
            throw Oops.Bah(BarErrorCode.BarModel1003, modelKey); // 条码模型配置不是有效的 JSON

        model = JSON.Deserialize<BarModel>(modelBar.ModelContent);
        // Two requests that miss at the same time can each load and store the model; the later
        // assignment replaces the earlier one.
        Models[modelKey] = model;
        return model;
    }

    /// <summary>
    /// 加入条码模型
    /// </summary>
    /// <param name="modelKey"></param>
    /// <param name="model"></param>
    public void AddModel(string modelKey, IBarModel model)
    {
        Models[modelKey] = model;
    }

    /// <summary>
    /// 更新条码模型
    /// </summary>
    /// <param name="modelKey"></param>
    /// <param name="model"></param>
    public void UpdateModel(string modelKey, IBarModel model)
    {
        // Replaces only the cached object, so the SysModelBar row and this cache can hold
        // different definitions.
        Models[modelKey] = model;
    }

    /// <summary>
    /// 删除条码模型
    /// </summary>
    /// <param name="modelKey"></param>
    public void DeleteModel(string modelKey)
    {
        // After removal, the next GetModel for this key reloads it from the database.
        Models.Remove(modelKey);
    }

    /// <summary>
    /// 是否存在条码模型
    /// </summary>
    /// <param name="modelKey"></param>
    public bool ContainModel(string modelKey)
    {
        // A model that exists in the database but has not been loaded yet returns false.
        return Models.ContainsKey(modelKey);
    }

    /// <summary>
    /// 根据标识获取条码模型的字段架构
    /// </summary>
    /// <param name="modelKey"></param>
    /// <returns></returns>
    public BarModelSchema GetModelSchema(string modelKey)
    {
        // The same error path as GetModel applies, so an unknown key throws rather than returning
        // null.
        return GetModel(modelKey).ModelSchema;
    }
}
