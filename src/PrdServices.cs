/*
 * Two services recompute a header status from related rows and write it back with one UPDATE per
 * requested Id, including Ids with no related rows.
 */
namespace Lanvirex.Application;

/// <summary>
/// 制令单服务
/// </summary>
public class PrdMiService : ITransient
{
    protected SqlSugarRepository<PrdMi> Rep { get; }

    public PrdMiService(SqlSugarRepository<PrdMi> rep)
    {
        Rep = rep;
    }

    /// <summary>
    /// 刷新首检状态：有工序首检不合格为不合格，全部合格为合格，否则为空
    /// </summary>
    public void RefreshStatus(List<long> ids)
    {
        // Entries are matched on Id, which holds their header's Id here.
        var entries = Rep.Change<PrdMiEntry>().AsQueryable().Where(u => ids.Contains(u.Id)).ToList();
        foreach (var id in ids)
        {
            var results = entries.Where(u => u.Id == id).Select(u => u.FirstInspectResult).ToList();
            // E.g. [Qualified, Unqualified] gives Unqualified, [Qualified, null] gives null, and
            // no entries gives null.
            QmInspectResult? status = results.Any(u => u == QmInspectResult.Unqualified) ? QmInspectResult.Unqualified
                : results.Count > 0 && results.All(u => u == QmInspectResult.Qualified) ? QmInspectResult.Qualified
                : null;
            Rep.AsUpdateable().SetColumns(u => new PrdMi { FirstInspectStatus = status }).Where(u => u.Id == id).ExecuteCommand();
        }
    }
}

/// <summary>
/// 派工单服务
/// </summary>
public class PrdDispatchService : ITransient
{
    protected SqlSugarRepository<PrdDispatch> Rep { get; }

    public PrdDispatchService(SqlSugarRepository<PrdDispatch> rep)
    {
        Rep = rep;
    }

    /// <summary>
    /// 刷新开工状态：有开工记录即为已开工
    /// </summary>
    public void RefreshStatus(List<long> ids)
    {
        var started = Rep.Change<PrdOperStartWork>().AsQueryable().Where(u => ids.Contains(u.DispatchId)).Select(u => u.DispatchId).ToList();
        foreach (var id in ids)
        {
            // An Id without start records gets false, so the flag is cleared as well as set.
            var isStarted = started.Contains(id);
            Rep.AsUpdateable().SetColumns(u => new PrdDispatch { IsStarted = isStarted }).Where(u => u.Id == id).ExecuteCommand();
        }
    }
}
