/*
 * Serves operation start-work records through the shared business service base, supplying the
 * production bill query definition, default search filters and default list columns. Add and
 * update both pass through one shared pre-save step, which runs after the base hooks. Deletion is
 * refused once a start record is linked to an operation report. After a successful delete, the
 * status of the owning dispatch bill is recalculated.
 */
using Microsoft.AspNetCore.Mvc;
using Lanvirex.Application.Model;
using Lanvirex.Core.Entity;

namespace Lanvirex.Application;

/// <summary>
/// 工序开工服务
/// </summary>
[ApiDescriptionSettings("默认业务分组", Name = "PrdOperStartWork", Order = 100)]
public class PrdOperStartWorkService : LanvirexBaseService<PrdOperStartWork>, IDynamicApiController, ITransient
{
    /// <summary>
    /// 刀具仓储
    /// </summary>
    private readonly SqlSugarRepository<EngCutter> _cutterRep;

    public PrdOperStartWorkService(IServiceProvider serviceProvider, SqlSugarRepository<PrdOperStartWork> rep) : base(
        serviceProvider, rep)
    {
        _cutterRep = serviceProvider.GetService<SqlSugarRepository<EngCutter>>();
    }

    protected override IQueryDefine GetQueryDefine()
    {
        return new PrdBillQueryDefine();
    }

    protected override List<LiteSearchColumn> GetCustomQueryDefaultSearchColumns(
        IDictionary<string, QueryColumnInfo> columnInfos)
    {
        // Bill numbers and employee fields are matched with Like, while StartTime filters through
        // Between over a date-range input.
        return
        [
            new LiteSearchColumn
            {
                FieldName = "DispatchBillNo", Op = DataQueryOp.Like, InputCtrl = InputCtrlType.Input
            },
            new LiteSearchColumn { FieldName = "MiBillNo", Op = DataQueryOp.Like, InputCtrl = InputCtrlType.Input },
            new LiteSearchColumn
            {
                FieldName = "OperEmpNumber", Op = DataQueryOp.Like, InputCtrl = InputCtrlType.Input
            },
            new LiteSearchColumn { FieldName = "OperEmpName", Op = DataQueryOp.Like, InputCtrl = InputCtrlType.Input },
            new LiteSearchColumn
            {
                FieldName = "StartTime", Op = DataQueryOp.Between, InputCtrl = InputCtrlType.DateRange
            }
        ];
    }

    protected override List<string> GetCustomQueryDefaultFieldNames(IDictionary<string, QueryColumnInfo> columnInfos)
    {
        return
        [
            "DispatchBillNo",
            "MiBillNo",
            "OperReportBillNo",
            "OperNo",
            "OperName",
            "MaterialNumber",
            "MaterialName",
            "MaterialSpecification",
            "DepartmentName",
            "StartTime",
            "OperEmpNumber",
            "OperEmpName",
            "EquipmentNumber",
            "EquipmentName",
            "CreateTime"
        ];
    }

    protected override void OnBeforeAdd(PrdOperStartWork entity)
    {
        base.OnBeforeAdd(entity);
        // Runs after the base hook, so any values the base sets are already on the entity; update
        // uses the same order.
        BeforeSave(entity);
    }

    protected override void OnBeforeUpdate(PrdOperStartWork entity)
    {
        base.OnBeforeUpdate(entity);
        BeforeSave(entity);
    }

    private void BeforeSave(PrdOperStartWork entity)
    {
    }

    protected override void OnBeforeDelete(PrdOperStartWork entity)
    {
        base.OnBeforeDelete(entity);
        // A linked operation report means the start has already been reported. The dispatch bill
        // number and employee name are loaded only to fill the error message with the start time,
        // and the throw stops the delete before any row is removed.
        if (entity.OperReportId.HasValue)
        {
            var dispatch = Rep.Change<PrdDispatch>().GetFirst(u => u.Id == entity.DispatchId);
            var emp = Rep.Change<BdEmployee>().GetFirst(u => u.Id == entity.OperEmpId);
            throw Oops.Bah(ErrorCodes.PrdErrorCode.PrdOperStartWork1001, dispatch.BillNo, emp.Name, entity.StartTime);
        }
    }

    protected override void OnAfterDelete(PrdOperStartWork entity)
    {
        base.OnAfterDelete(entity);
        // Runs once the row is gone, so the dispatch status is recalculated without this start
        // record. The dispatch service is resolved from the provider at call time.
        var dispatchService = ServiceProvider.GetService<PrdDispatchService>();
        dispatchService.RefreshStatus([entity.DispatchId]);
    }
}
