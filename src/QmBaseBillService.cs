/*
 * Abstract base for quality bill services: it keeps the standard bill lifecycle and only replaces
 * the query definition with the quality-specific one.
 */
using System.Linq.Expressions;
using Admin.NET.Core;
using Furion.FriendlyException;
using Lanvirex.Core.Entity;
using Lanvirex.Core.Enum;
using Lanvirex.Core.Extension;

namespace Lanvirex.Application;

public abstract class QmBaseBillService<TEntity> : BaseBillService<TEntity>
    where TEntity : BillEntityBase, new()
{
    protected QmBaseBillService(IServiceProvider serviceProvider, SqlSugarRepository<TEntity> rep) : base(
        serviceProvider, rep)
    {
    }

    protected override IQueryDefine GetQueryDefine()
    {
        return new QmBillQueryDefine();
    }
}
