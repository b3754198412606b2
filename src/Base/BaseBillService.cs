/*
 * Adds an approval step to the generic bill service: new bills start as Draft, and Audit or
 * UnAudit moves each requested bill between Draft and Audited. Both actions share one loop. For
 * each bill it reloads the row, checks its status and runs the hooks around a write of only the
 * status column. That work happens in the bill's own unit of work, and business errors are
 * returned per id instead of failing the batch.
 */
using Microsoft.AspNetCore.Mvc;

namespace Lanvirex.Application;

/// <summary>
/// 单据执行结果
/// </summary>
public class BillExecResult
{
    public long Id { get; set; }
    public string BillNo { get; set; }
    public bool IsSuccess { get; set; }
    public string Message { get; set; }
}

/// <summary>
/// 单据服务基类：在业务服务基类之上提供审核（创建 -> 已审核）与反审核（已审核 -> 创建）
/// </summary>
public abstract class BaseBillService<TEntity> : LanvirexBaseService<TEntity> where TEntity : BillEntityBase, new()
{
    protected BaseBillService(IServiceProvider serviceProvider, SqlSugarRepository<TEntity> rep) : base(serviceProvider, rep)
    {
    }

    /// <summary>
    /// 新单据为创建状态，没有单据编号时按实体名和新 Id 生成
    /// </summary>
    protected override void OnBeforeAdd(TEntity entity)
    {
        base.OnBeforeAdd(entity);
        // Any status sent by the client is overwritten, so Audited is reached only through Audit.
        entity.DocumentStatus = DocumentStatus.Draft;
        // The numeric suffix is a fresh YitIdHelper value, not entity.Id, which AddAsync assigns
        // only after this hook has run.
        if (string.IsNullOrEmpty(entity.BillNo)) entity.BillNo = typeof(TEntity).Name + YitIdHelper.NextId();
    }

    [HttpPost("audit")]
    public virtual Task<List<BillExecResult>> Audit(IdsInput input)
    {
        return AuditAsync(input);
    }

    [HttpPost("unAudit")]
    public virtual Task<List<BillExecResult>> UnAudit(IdsInput input)
    {
        return UnAuditAsync(input);
    }

    /// <summary>
    /// 审核，每张单据一个结果
    /// </summary>
    [NonAction]
    public virtual Task<List<BillExecResult>> AuditAsync(IdsInput input)
    {
        return ChangeStatusAsync(input, DocumentStatus.Draft, DocumentStatus.Audited, OnBeforeAudit, OnAfterAudit);
    }

    /// <summary>
    /// 反审核，每张单据一个结果
    /// </summary>
    [NonAction]
    public virtual Task<List<BillExecResult>> UnAuditAsync(IdsInput input)
    {
        return ChangeStatusAsync(input, DocumentStatus.Audited, DocumentStatus.Draft, null, OnAfterUnAudit);
    }

    /// <summary>
    /// 逐张单据（含分录）校验状态后改变状态并调用钩子；一张单据的改动在一个事务里，失败时回滚并记下消息
    /// </summary>
    private async Task<List<BillExecResult>> ChangeStatusAsync(IdsInput input, DocumentStatus fromStatus, DocumentStatus toStatus,
        Action<TEntity> beforeAction, Action<TEntity> afterAction)
    {
        var results = new List<BillExecResult>();
        foreach (var id in input.Ids)
        {
            // Added before any check, so each requested id yields one entry, with IsSuccess left
            // false on every early exit; auditing ids [5, 5] succeeds once and reports the wrong
            // status the second time.
            var result = new BillExecResult { Id = id };
            results.Add(result);
            var entity = await Rep.AsQueryable().IncludeNavCol(true).Where(u => u.Id == id).FirstAsync();
            if (entity == null)
            {
                result.Message = L.Text["单据Id: {0}不存在", id];
                continue;
            }

            result.BillNo = entity.BillNo;
            if (entity.DocumentStatus != fromStatus)
            {
                result.Message = L.Text["单据[{0}]的状态不是{1}", entity.BillNo, fromStatus];
                continue;
            }

            using var uow = Rep.Context.CreateContext(Rep.Context.Ado.IsNoTran());
            try
            {
                beforeAction?.Invoke(entity);
                entity.DocumentStatus = toStatus;
                // Only DocumentStatus is written; other changes a hook makes to the entity are not
                // saved by this statement.
                await Rep.Context.Updateable(entity).UpdateColumns(u => new { u.DocumentStatus }).ExecuteCommandAsync();
                afterAction(entity);
                uow.Commit();
                result.IsSuccess = true;
            }
            catch (AppFriendlyException ex)
            {
                // Only AppFriendlyException becomes a per-bill message; any other exception ends
                // the whole request, with earlier bills already committed.
                result.Message = ex.Message;
            }
        }

        return results;
    }

    protected virtual void OnBeforeAudit(TEntity entity)
    {
    }

    protected virtual void OnAfterAudit(TEntity entity)
    {
    }

    protected virtual void OnAfterUnAudit(TEntity entity)
    {
    }
}
