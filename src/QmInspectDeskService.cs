/*
 * Serves the quality-inspection desk. It picks the inspection item that applies to a material,
 * material group or operation, lists defect reasons with their handling processes, uploads base64
 * photos, and for five kinds of check turns a scanned code into source-bill rows and then saves a
 * submitted result. Each scan endpoint first tries the code as a barcode and takes the bill and
 * entry ids from it; otherwise it matches the code against the bill number columns. Each submit
 * endpoint loads the inspection item named by the first result row and then the source bill. It
 * builds a draft QmInspect whose entries, defect entries and barcode entries are linked by freshly
 * generated ids, then adds and audits it in one transaction that is committed only after a
 * successful audit. Every query goes through one QmInspect repository, switched to other entities
 * with Change.
 */
using Mapster;
using Microsoft.AspNetCore.Mvc;
using Lanvirex.Core.Entity;
using Lanvirex.Core.Enum;
using Lanvirex.Core.Extension;
using SqlSugar;

namespace Lanvirex.Application;

/// <summary>
/// 检验台服务 🧩
/// </summary>
[ApiDescriptionSettings("默认业务分组", Name = "QmInspectDesk", Order = 100)]
public class QmInspectDeskService : IDynamicApiController
{
    /// <summary>
    /// Kept so that UploadImage can resolve the file service on each call; the other two
    /// dependencies are resolved once, in the constructor.
    /// </summary>
    private readonly IServiceProvider _serviceProvider;
    /// <summary>
    /// Every query in the class goes through this repository, switched to other entity types with
    /// Change. Its context also supplies the unit of work that the submit endpoints open.
    /// </summary>
    private readonly SqlSugarRepository<QmInspect> _inspectRep;           // 检验仓储
    /// <summary>
    /// Performs the insert and the audit of the built inspection bill. The submit methods call
    /// First on the audit result, so they rely on that list having at least one element.
    /// </summary>
    private readonly QmInspectService _inspectService;                   // 检验服务

    public QmInspectDeskService(IServiceProvider serviceProvider)
    {
        _serviceProvider = serviceProvider;
        // GetService returns null for a type that is not registered, so a missing registration
        // shows up only when the field is first used, not at construction.
        _inspectRep = serviceProvider.GetService<SqlSugarRepository<QmInspect>>();
        _inspectService = serviceProvider.GetService<QmInspectService>();
    }

    #region 获取检验项目

    /// <summary>
    /// 获取检验项目
    /// </summary>
    /// <param name="input"></param>
    /// <returns></returns>
    [HttpPost("getInspectItem")]
    public async Task<QmInspectDeskInspectItemInfo> GetInspectItem(QmInspectDeskGetInspectItemInput input)
    {
        // At least one key is required, because the selection below chooses its branch by which
        // ids are present; BusinessType alone cannot choose an item.
        if (input.MaterialId == null && input.OperId == null)
            throw new ArgumentNullException(nameof(input), "物料Id或工序Id不能同时为空");

        BdMaterial material = null;
        EngOper oper = null;

        // Material and operation rows are loaded only to get the material group id and the names
        // for the error message. A given id that matches no row leaves the variable null without
        // an error.
        if (input.MaterialId != null)
        {
            material = await _inspectRep.Change<BdMaterial>().GetFirstAsync(u => u.Id == input.MaterialId);
        }
        if (input.OperId != null)
        {
            oper = await _inspectRep.Change<EngOper>().GetFirstAsync(u => u.Id == input.OperId);
        }
        // Null when no material id was given or the material was not found, so the group condition
        // in the query below then compares against null.
        var materialGroupId = material?.MaterialGroupId;

        // Loads in one query every enabled item of the requested business type that matches by
        // material, material group or operation. The precedence between those bindings is decided
        // in memory below, not in SQL.
        var inspectItemList = await _inspectRep.Change<QmInspectItem>().AsQueryable()
            .Where(u => u.IsForbid == false && u.BusinessType == input.BusinessType)

            .Where(u => u.MaterialId == input.MaterialId || u.MaterialGroupId == materialGroupId || u.OperId == input.OperId)

            .ToListAsync();

        QmInspectItem inspectItem;
        // With both ids, a binding on this exact operation and material wins; otherwise a plain
        // operation binding is used. Example: MaterialId 10 and OperId 3 first look for
        // BindOperMaterial with 10 and 3, then for BindOper with 3. Material-only and group
        // bindings are never chosen in this branch.
        if (input.MaterialId != null && input.OperId != null)
        {
            inspectItem = inspectItemList.FirstOrDefault(u => u.BindType == QmInspectBindType.BindOperMaterial
                                                  && u.MaterialId == input.MaterialId && u.OperId == input.OperId)
                                                  ?? inspectItemList.FirstOrDefault(u => u.BindType == QmInspectBindType.BindOper && u.OperId == input.OperId);
        }
        else if (input.OperId != null)
        {
            // With an operation only, material and group bindings may still be in the list, but
            // they are ignored.
            inspectItem = inspectItemList.FirstOrDefault(u => u.BindType == QmInspectBindType.BindOper && u.OperId == input.OperId);
        }
        else
        {
            // With a material only, an item bound to the material itself takes precedence over one
            // bound to its material group. When several rows match, FirstOrDefault keeps the first
            // one the query returned.
            inspectItem = inspectItemList.FirstOrDefault(u => u.BindType == QmInspectBindType.BindMaterial && u.MaterialId == input.MaterialId)
                          ?? inspectItemList.FirstOrDefault(u => u.BindType == QmInspectBindType.BindMaterialGroup && u.MaterialGroupId == materialGroupId);
        }

        // The message names the operation whenever its row was found, otherwise the material. If
        // neither row exists, the material name falls back to an empty string.
        if (inspectItem == null)
            throw Oops.Bah(oper != null ? L.Text["未查询到工序[{0}]所对应的检验项目", oper.Name] : L.Text["未查询到物料[{0}]所对应的检验项目", material?.Name ?? ""]);

        // Reloads the chosen item by its Id through IncludeNavCol. The mapping below reads Entries
        // from this reloaded instance, not from the list row.
        inspectItem = await _inspectRep.Change<QmInspectItem>().AsQueryable().IncludeNavCol(false)
           .Where(u => u.Id == inspectItem.Id).FirstAsync();

        // Each item entry becomes one child row. InspectItemEntryId carries the entry's EntryId,
        // the key that GetDefectReasonAndProcess and BuildQmInspectEntries look entries up by.
        return new QmInspectDeskInspectItemInfo
        {
            InspectItemId = inspectItem.Id,
            InspectItemNumber = inspectItem.Number,
            InspectItemName = inspectItem.Name,
            InspectChildItemInfos = inspectItem.Entries.Select(u => new QmInspectDeskInspectChildItemInfo
            {
                InspectItemEntryId = u.EntryId,
                InspectChildItem = u.InspectChildItem,
                InspectMethod = u.InspectMethod,
                InspectStdValue = u.InspectStdValue,
                DataInputType = u.DataInputType,
                InspectFloatValue = u.InspectFloatValue,
                IsSpecial = u.IsSpecial
            }).ToList()
        };
    }
    #endregion

    #region 上传图片
    /// <summary>
    /// 上传图片
    /// </summary>
    /// <returns></returns>
    [HttpPost("uploadImage")]
    public async Task<List<string>> UploadImage([FromBody] QmInspectDeskUploadImageInput input)
    {
        // Holds one path or URL per uploaded image, in the same order as the input list.
        var uploadedFiles = new List<string>();

        // An empty list returns at once, without resolving the file service.
        if (!input.ImageList.Any())
            return uploadedFiles;

        // Images are uploaded one after another. If an upload throws, the exception leaves the
        // loop, nothing is returned, and files stored by earlier iterations are not removed here.
        foreach (var imgStr in input.ImageList)
        {
            // The file service is resolved from the captured provider for each image. Content type
            // and file name are passed as null, and TargetPath hands its date placeholders to the
            // service unchanged.
            var file = await App.GetService<SysFileService>(_serviceProvider)
                .UploadFileFromBase64(new UploadFileFromBase64Input
                {
                    FileDataBase64 = imgStr,
                    ContentType = null,
                    FileName = null,
                    FileType = "检验结果",                                                            // 文件夹
                    TargetPath = "upload/inspectResult/{yyyy}/{MM}/{dd}"                               // 存储路径
                });

            // For the Local bucket the value is built from the stored folder, file id and suffix:
            // for example, FilePath upload/x with Id 42 and Suffix .jpg gives upload/x/42.jpg. For
            // any other bucket the service's Url is returned.
            uploadedFiles.Add(file.BucketName == "Local" ?
                $"{file.FilePath}/{file.Id}{file.Suffix}" :
                file.Url);
        }

        return uploadedFiles;
    }
    #endregion

    #region 获取缺陷原因和处理方式

    /// <summary>
    /// 获取缺陷原因和处理方式
    /// </summary>
    /// <param name="inspectItemEntryId"></param>
    /// <returns></returns>
    [HttpGet("getDefectReasonAndProcess")]
    public async Task<List<QmInspectDeskDefectReason>> GetDefectReasonAndProcess([FromQuery] long inspectItemEntryId)
    {
        // The reason entries linked to the item entry supply the defect reason types. An entry
        // with none gives an empty type set, no matching processes and an empty result.
        var inspectItemReasonList = await _inspectRep.Change<QmInspectItemReasonEntry>().GetListAsync(u => u.RelEntryId == inspectItemEntryId);

        // Keeps the enabled handling processes whose reason belongs to one of those types. The
        // filter reaches through the DefectReason navigation, and the grouping below reads each
        // loaded process's DefectReason.
        var defectProcessList = await _inspectRep.Change<QmDefectProcess>().AsQueryable().IncludeNavCol(false)
             .Where(u => u.IsForbid == false && inspectItemReasonList.Select(p => p.DefectReasonTypeId).Contains(u.DefectReason.DefectTypeId))
             .ToListAsync();

        // Each distinct reason object becomes one row, holding the processes whose DefectReasonId
        // equals that reason's Id. Example: processes A and B under reason R1 and C under R2 give
        // R1 with [A, B] and R2 with [C]. Every process row repeats its reason's id, number and
        // name.
        return defectProcessList.Select(u => u.DefectReason).Distinct().Select(defectReason => new QmInspectDeskDefectReason
        {
            DefectReasonId = defectReason.Id,
            DefectReasonNumber = defectReason.Number,
            DefectReasonName = defectReason.Name,
            DefectProcesses = defectProcessList.Where(u => u.DefectReasonId == defectReason.Id).Select(u => new QmInspectDeskDefectProcess
            {
                DefectReasonId = defectReason.Id,
                DefectReasonNumber = defectReason.Number,
                DefectReasonName = defectReason.Name,
                DefectProcessId = u.Id,
                DefectProcessNumber = u.Number,
                DefectProcessName = u.Name,
            })
            .ToList()
        }).ToList();
    }

    #endregion

    #region 数据添加

    /// <summary>
    /// 获取检验项目
    /// </summary>
    /// <returns></returns>
    private async Task<QmInspectItem> GetInspectItem(List<QmInspectDeskSubmitInspectEntryResult> inspectEntryResults)
    {
        // A submit with no result rows is rejected before any other lookup.
        if (inspectEntryResults.Count <= 0)
            throw Oops.Oh(L.Text["没有检验项目"]);

        // Only the first row's item id is used. BuildQmInspectEntries then throws for any row
        // whose entry is not among that item's entries.
        var inspectItemId = inspectEntryResults.First().InspectItemId;

        // Loaded with IncludeNavCol(true), because BuildQmInspectEntries looks up each submitted
        // row among this item's Entries.
        var inspectItem = await _inspectRep.Change<QmInspectItem>().AsQueryable().IncludeNavCol(true).Where(u => u.Id == inspectItemId).FirstAsync();
        // Reached when the id matches no item; the exception ends the submit before anything is
        // written.
        if (inspectItem == null)
        {
            throw Oops.Oh(L.Text["检验项目Id: {0}不存在", inspectItemId]);
        }
        return inspectItem;
    }

    /// <summary>
    /// 构建检验单明细
    /// </summary>
    /// <param name="inspectEntryResults"></param>
    /// <param name="inspectItem"></param>
    /// <param name="inspectId"></param>
    /// <returns></returns>
    private static List<QmInspectEntry> BuildQmInspectEntries(List<QmInspectDeskSubmitInspectEntryResult> inspectEntryResults, QmInspectItem inspectItem, long inspectId)
    {
        // The Select index gives each inspect entry a 1-based Seq in submitted order; three
        // results get Seq 1, 2 and 3.
        return inspectEntryResults.Select((entryResult, index) =>
        {
            // Each result must reference an entry of the loaded item. Method, standard value,
            // float value and the special flag are copied from that item entry, while the five
            // data readings come from the submitted result.
            var itemEntry = inspectItem.Entries.FirstOrDefault(u => u.EntryId == entryResult.InspectItemEntryId)
                ?? throw Oops.Oh(L.Text["检验项目Id: {0}不存在", entryResult.InspectItemEntryId]);

            // 构建检验单明细
            var entryId = YitIdHelper.NextId();
            // The new EntryId is kept in a local because every defect entry built below points
            // back to it through RelEntryId. All three levels also carry the bill Id passed in.
            // The outer ToList runs this lambda at once. Ids are therefore generated, and unknown
            // entries throw, during the BuildQmInspectEntries call itself.
            return new QmInspectEntry
            {
                EntryId = entryId,
                Id = inspectId,
                Seq = index + 1,
                InspectChildItem = itemEntry.InspectChildItem,
                InspectMethod = itemEntry.InspectMethod,
                InspectStdValue = itemEntry.InspectStdValue,
                Memo = null,
                InspectData1 = entryResult.InspectData1,                                       // 第1次检验数据 
                InspectData2 = entryResult.InspectData2,                                       // 第2次检验数据 
                InspectData3 = entryResult.InspectData3,                                       // 第3次检验数据 
                InspectData4 = entryResult.InspectData4,                                       // 第4次检验数据 
                InspectData5 = entryResult.InspectData5,                                       // 第5次检验数据 
                InspectFloatValue = itemEntry.InspectFloatValue,                                // 浮动值
                IsSpecial = itemEntry.IsSpecial,                                                // 特采标识
                DefectEntries = entryResult.DefectProcesses?.GroupBy(process => process.DefectReasonId)
                .Select((reasonGroup, reasonIndex) =>
                {
                    // 构建不良品明细
                    var defectEntryId = YitIdHelper.NextId();
                    // One defect entry is made per distinct reason, in order of first appearance,
                    // and the Select index gives its Seq. Example: processes (R1,P1), (R2,P2),
                    // (R1,P3) give R1 as Seq 1 holding P1 and P3 as Seq 1 and 2, and R2 as Seq 2
                    // holding P2. A null DefectProcesses leaves DefectEntries null, not empty, and
                    // UnqualifiedQty is always 0 here. Its process entries link to it through
                    // RelEntryId, which holds this defect entry's EntryId.
                    return new QmInspectDefectEntry
                    {
                        EntryId = defectEntryId,
                        Id = inspectId,
                        Seq = reasonIndex + 1,
                        RelEntryId = entryId,
                        DefectReasonId = reasonGroup.Key,
                        UnqualifiedQty = 0,
                        Memo = null,
                        DefectProcessEntries = reasonGroup.Select((p, processIndex) =>
                            new QmInspectDefectProcessEntry             // 构建不良品信息
                            {
                                EntryId = YitIdHelper.NextId(),         // 分录Id
                                Id = inspectId,        // 检验单Id
                                Seq = processIndex + 1,                // 序号
                                RelEntryId = defectEntryId,            // 不良品明细关联Id
                                DefectProcessId = p.DefectProcessId,   // 缺陷处理方式Id
                                DefectProcessNumber = p.DefectProcessNumber,   // 缺陷处理方式编码
                                DefectProcessName = p.DefectProcessName,  // 缺陷处理方式名称
                                Memo = null                            // 备注
                            }
                        ).ToList()
                    };
                }).ToList()
            };
        }).ToList();
    }

    /// <summary>
    /// 构建检验单条码
    /// </summary>
    /// <param name="barcodes"></param>
    /// <param name="inspectId"></param>
    /// <returns></returns>
    private List<QmInspectBarcodeEntry> BuildQmInspectBarcode(List<QmInspectDeskSubmitBarcode> barcodes, long inspectId)
    {
        // Each submitted barcode becomes one entry with a 1-based Seq in input order, a new
        // EntryId and the bill Id. The barcode id, inspected quantity and defect reason are
        // carried over as given.
        var barcodeEntries = new List<QmInspectBarcodeEntry>();

        // An empty barcode list gives an empty result, so a bill submitted without scanned
        // barcodes has no barcode entries.
        if (barcodes.Count <= 0) return barcodeEntries;

        barcodeEntries.AddRange(barcodes.Select((b, index) =>
        {
            return new QmInspectBarcodeEntry
            {
                EntryId = YitIdHelper.NextId(),                         // 分录Id
                Id = inspectId,                                   // 检验单号
                Seq = index + 1,                                             // 序号
                BarcodeId = b.BarcodeId,                                     // 条码Id
                InspectQty = b.InspectQty,                                   // 检验数量
                DefectReasonId = b.DefectReasonId                           // 缺陷原因Id
            };
        }));
        return barcodeEntries;
    }


    #endregion

    #region 制程首件
    /// <summary>
    /// 扫描编码检查
    /// </summary>
    /// <returns></returns>
    [HttpGet("firstArticleScanCode")]
    public async Task<List<QmInspectDeskScanInfo>> FirstArticleScanCode(string scanCode)
    {
        // These stay null unless the scan is a barcode; whether they are null decides which of the
        // WhereIF filters below applies.
        long? billId = null;
        long? billEntryId = null;

        // 扫描是否是条码
        var barcodeInfoList = new List<QmInspectDeskBarcodeInfo>();
        // The scanned code is tried as a barcode value first.
        var barcode = await _inspectRep.Change<BdBarcode>().GetFirstAsync(u => u.Barcode == scanCode);
        if (barcode != null)
        {
            // The bill is the barcode's last executed bill, else its source bill. The entry
            // prefers CurMiEntryId, then the last executed entry, then the source entry. Example:
            // LastExecBillId null and SrcBillId 500 give bill 500, and CurMiEntryId 77 gives entry
            // 77 whatever the other two hold.
            billId = barcode.LastExecBillId ?? barcode.SrcBillId;
            billEntryId = barcode.CurMiEntryId ?? barcode.LastExecBillEntryId ?? barcode.SrcBillEntryId;

            // The barcode's whole quantity is offered as the default inspected quantity, with no
            // defect reason yet.
            barcodeInfoList.Add(new QmInspectDeskBarcodeInfo
            {
                BarcodeId = barcode.Id,
                Barcode = barcode.Barcode,
                Qty = barcode.Qty,
                InspectQty = barcode.Qty,
                DefectReason = null
            });
        }

        // 扫描是否是单据号
        var result = await _inspectRep.Change<PrdMi>().AsQueryable()
            .LeftJoin<PrdMiEntry>((t1, t2) => t1.Id == t2.Id)
            .LeftJoin<BdMaterial>((t1, t2, t3) => t1.MaterialId == t3.Id)
            .LeftJoin<EngOper>((t1, t2, t3, t4) => t2.OperId == t4.Id)
            .Where((t1, t2, t3, t4) => t1.DocumentStatus == DocumentStatus.Audited)
            .WhereIF(billId == null, (t1, t2, t3, t4) => t1.BillNo == scanCode || t1.EsBillNo == scanCode)
            .WhereIF(billId != null, (t1, t2, t3, t4) => t1.Id == billId && t2.EntryId == billEntryId)
            .Select((t1, t2, t3, t4) => new QmInspectDeskScanInfo
            {
                BillKey = "PrdMi",
                BillId = t1.Id,
                BillEntryId = t2.EntryId,
                BillNo = t1.BillNo,
                Qty = t1.Qty,
                MaterialId = t3.Id,
                MaterialNumber = t3.Number,
                MaterialName = t3.Name,
                MaterialSpecification = t3.Specification,
                OperId = t4.Id,
                OperName = t4.Name,
                OperNo = t2.OperNo,
            }).ToListAsync();

        // Only audited orders match. From a barcode, the bill and entry ids select a single row.
        // From a bill number no entry filter applies, so each entry of the order yields its own
        // row with its operation. An empty result covers a code that is neither a barcode nor an
        // order number, and also a barcode whose order is not audited.
        if (result.Count == 0)
            throw Oops.Oh(L.Text["{0} 不是条码或者制令单单据编号", scanCode]);

        // The barcode details are attached to the first row only, so the client receives them once
        // whatever the row count.
        if (barcodeInfoList.Count > 0)
            result.First().BarcodeInfos = barcodeInfoList;

        return result;
    }

    /// <summary>
    /// 提交
    /// </summary>
    /// <returns></returns>
    [HttpPost("firstArticleSubmit")]
    public async Task FirstArticleSubmit([FromBody] QmInspectDeskFirstArticleSubmitInput input)
    {
        // The item is resolved first, so an unknown item or an empty result list fails before the
        // bill lookups.
        var inspectItem = await GetInspectItem(input.InspectEntryResults);

        // Header and entry are fetched separately, the entry by its EntryId alone, and each
        // missing row raises its own message.
        var mi = await _inspectRep.Change<PrdMi>().AsQueryable().Where(u => u.Id == input.BillId).FirstAsync();
        if (mi == null) throw Oops.Oh(L.Text["制令单Id: {0}不存在", input.BillId]);

        var miEntry = await _inspectRep.Change<PrdMiEntry>().AsQueryable().Where(u => u.EntryId == input.BillEntryId).FirstAsync();
        if (miEntry == null) throw Oops.Oh(L.Text["制令单分录Id: {0}不存在", input.BillEntryId]);

        // Created in Draft status and audited right after it is added below. QualifiedQty is
        // inspected minus unqualified: 50 inspected with 3 unqualified gives 47. Picture1 to
        // Picture3 take the first three image paths; with fewer paths the rest stay null, and
        // extra paths are not stored. Operation and finished quantity come from the order entry;
        // material, unit, batch and order number come from the header.
        var inspect = new QmInspect
        {
            Id = YitIdHelper.NextId(),                     // 编码Id
            DocumentStatus = DocumentStatus.Draft,      // 单据状态
            Memo = null,                                // 备注
            BusinessType = QmInspectBusinessType.ProcessCheckFst, // 业务类型
            CustomerId = null,                          // 客户Id
            SupplierId = null,                          // 供应商Id
            OperNo = miEntry.OperNo,               // 工序编号
            OperId = miEntry.OperId,                     // 工序Id
            MaterialId = mi.MaterialId,                 // 物料Id
            UnitId = mi.UnitId,                         // 单位Id
            OperFinishQty = miEntry.FinishQty,      // 工序完工数量
            InspectQty = input.TotalInspectQty,           // 检验数量
            BatchNo = mi.BatchNo,                       // 批次号
            OrderBillNo = mi.OrderBillNo,             // 订单号
            SrcBillKey = "PrdMi",                       // 源单实体
            SrcBillNo = mi.BillNo,                      // 源单编号
            SrcBillEntrySeq = miEntry.Seq,              // 源单明细序号
            SrcBillId = mi.Id,                          // 源单Id
            SrcBillEntryId = miEntry.EntryId,           // 源单分录Id
            InspectType = inspectItem.InspectType,           // 检验类型
            InspectResult = input.InspectResult,             // 合格标识
            InspectHandle = input.InspectHandle,             // 不良处理方式
            InspectTime = DateTime.Now,                 // 检验日期
            QualifiedQty = input.TotalInspectQty - input.TotalUnqualifiedQty,          // 合格数量
            UnqualifiedQty = input.TotalUnqualifiedQty,          // 不合格数量
            ReworkQty = 0,                              // 返工数量
            ScrapQty = 0,                               // 报废数量
            InspectEmpId = input.InspectEmpId,                 // 检验人Id
            OperEmpId = null,                           // 操作员Id
            EquipmentId = null,                         // 设备Id
            OutSrcBillNo = null,                        // 外部单据号
            InspectItemId = inspectItem.Id,                  // 检验项目Id
            FirstPiece = null,                          // 首末件标识
            IsSelfInspection = false,                   // 是否自检
            Picture1 = input.ImagePaths.FirstOrDefault(),                             // 图片1 
            Picture2 = input.ImagePaths.ElementAtOrDefault(1), // 图片2
            Picture3 = input.ImagePaths.ElementAtOrDefault(2), // 图片3
            SamplingQty = input.TotalSamplingQty,            // 抽检数
            LineId = input.LineId,                     // 产线Id
            Entries = new List<QmInspectEntry>(),
            BarcodeEntries = new List<QmInspectBarcodeEntry>(),
        };

        // 构建检验单明细
        inspect.Entries.AddRange(BuildQmInspectEntries(input.InspectEntryResults, inspectItem, inspect.Id));

        // 构建检验单条码
        inspect.BarcodeEntries.AddRange(BuildQmInspectBarcode(input.Barcodes, inspect.Id));

        // 事务
        using var uow = _inspectRep.RootContext.CreateContext(_inspectRep.Context.Ado.IsNoTran());

        // 代码添加
        await _inspectService.AddAsync(inspect);

        // 调用审批接口
        var execResult = await _inspectService.AuditAsync(new IdsInput
        {
            Ids = new(1) { inspect.Id }
        });

        // The unit of work above opens a transaction only when the context has none (IsNoTran),
        // and the add and the audit run inside it. A failed audit throws its message before
        // Commit, so when this unit of work owns the transaction, the inserted bill is rolled back
        // as it is disposed without a commit.
        if (!execResult.First().IsSuccess)
        {
            throw Oops.Bah(execResult.First().Message);
        }

        // Reached only after a successful audit, so the add and the audit are kept or discarded
        // together.
        uow.Commit();
    }

    #endregion
    #region 制程检验
    /// <summary>
    /// 扫描编码检查
    /// </summary>
    /// <returns></returns>
    [HttpGet("inProcessScanCode")]
    public async Task<List<QmInspectDeskScanInfo>> InProcessScanCode(string scanCode)
    {
        // This lookup matches the first-article scan step for step; the two desks differ only in
        // the business type their submits record.
        long? billId = null;
        long? billEntryId = null;

        // 扫描是否是条码
        var barcodeInfoList = new List<QmInspectDeskBarcodeInfo>();
        var barcode = await _inspectRep.Change<BdBarcode>().GetFirstAsync(u => u.Barcode == scanCode);
        if (barcode != null)
        {
            // Same precedence as the first-article scan: CurMiEntryId is preferred, so a barcode
            // resolves to its current order entry.
            billId = barcode.LastExecBillId ?? barcode.SrcBillId;
            billEntryId = barcode.CurMiEntryId ?? barcode.LastExecBillEntryId ?? barcode.SrcBillEntryId;

            barcodeInfoList.Add(new QmInspectDeskBarcodeInfo
            {
                BarcodeId = barcode.Id,
                Barcode = barcode.Barcode,
                Qty = barcode.Qty,
                InspectQty = barcode.Qty,
                DefectReason = null
            });
        }

        // 扫描是否是单据号
        var result = await _inspectRep.Change<PrdMi>().AsQueryable()
            .LeftJoin<PrdMiEntry>((t1, t2) => t1.Id == t2.Id)
            .LeftJoin<BdMaterial>((t1, t2, t3) => t1.MaterialId == t3.Id)
            .LeftJoin<EngOper>((t1, t2, t3, t4) => t2.OperId == t4.Id)
            .Where((t1, t2, t3, t4) => t1.DocumentStatus == DocumentStatus.Audited)
            .WhereIF(billId == null, (t1, t2, t3, t4) => t1.BillNo == scanCode || t1.EsBillNo == scanCode)
            .WhereIF(billId != null, (t1, t2, t3, t4) => t1.Id == billId && t2.EntryId == billEntryId)
            .Select((t1, t2, t3, t4) => new QmInspectDeskScanInfo
            {
                BillKey = "PrdMi",
                BillId = t1.Id,
                BillEntryId = t2.EntryId,
                BillNo = t1.BillNo,
                Qty = t1.Qty,
                MaterialId = t3.Id,
                MaterialNumber = t3.Number,
                MaterialName = t3.Name,
                MaterialSpecification = t3.Specification,
                OperId = t4.Id,
                OperName = t4.Name,
                OperNo = t2.OperNo,
            }).ToListAsync();

        // Empty means the code is neither a barcode with an audited order entry nor an audited
        // order number.
        if (result.Count == 0)
            throw Oops.Oh(L.Text["{0} 不是条码或者制令单单据编号", scanCode]);

        if (barcodeInfoList.Count > 0)
            result.First().BarcodeInfos = barcodeInfoList;

        return result;
    }

    /// <summary>
    /// 提交
    /// </summary>
    /// <returns></returns>
    [HttpPost("inProcessSubmit")]
    public async Task InProcessSubmit([FromBody] QmInspectDeskInProcessSubmitInput input)
    {
        // Follows the same sequence as FirstArticleSubmit: item, order header, order entry, build,
        // add, audit, commit.
        var inspectItem = await GetInspectItem(input.InspectEntryResults);

        var mi = await _inspectRep.Change<PrdMi>().AsQueryable().Where(u => u.Id == input.BillId).FirstAsync();
        if (mi == null) throw Oops.Oh(L.Text["制令单Id: {0}不存在", input.BillId]);

        var miEntry = await _inspectRep.Change<PrdMiEntry>().AsQueryable().Where(u => u.EntryId == input.BillEntryId).FirstAsync();
        if (miEntry == null) throw Oops.Oh(L.Text["制令单分录Id: {0}不存在", input.BillEntryId]);

        // Recorded with BusinessType ProcessCheck. Every other field is filled from the same order
        // header, order entry and input values as the first-article bill, including the qualified
        // quantity as inspected minus unqualified.
        var inspect = new QmInspect
        {
            Id = YitIdHelper.NextId(),                     // 编码Id
            DocumentStatus = DocumentStatus.Draft,      // 单据状态
            Memo = null,                                // 备注
            BusinessType = QmInspectBusinessType.ProcessCheck, // 业务类型
            CustomerId = null,                          // 客户Id
            SupplierId = null,                          // 供应商Id
            OperNo = miEntry.OperNo,               // 工序编号
            OperId = miEntry.OperId,                     // 工序Id
            MaterialId = mi.MaterialId,                 // 物料Id
            UnitId = mi.UnitId,                         // 单位Id
            OperFinishQty = miEntry.FinishQty,      // 工序完工数量
            InspectQty = input.TotalInspectQty,           // 检验数量
            BatchNo = mi.BatchNo,                       // 批次号
            OrderBillNo = mi.OrderBillNo,             // 订单号
            SrcBillKey = "PrdMi",                       // 源单实体
            SrcBillNo = mi.BillNo,                      // 源单编号
            SrcBillEntrySeq = miEntry.Seq,              // 源单明细序号
            SrcBillId = mi.Id,                          // 源单Id
            SrcBillEntryId = miEntry.EntryId,           // 源单分录Id
            InspectType = inspectItem.InspectType,           // 检验类型
            InspectResult = input.InspectResult,             // 合格标识
            InspectHandle = input.InspectHandle,             // 不良处理方式
            InspectTime = DateTime.Now,                 // 检验日期
            QualifiedQty = input.TotalInspectQty - input.TotalUnqualifiedQty,          // 合格数量
            UnqualifiedQty = input.TotalUnqualifiedQty,          // 不合格数量
            ReworkQty = 0,                              // 返工数量
            ScrapQty = 0,                               // 报废数量
            InspectEmpId = input.InspectEmpId,                 // 检验人Id
            OperEmpId = null,                           // 操作员Id
            EquipmentId = null,                         // 设备Id
            OutSrcBillNo = null,                        // 外部单据号
            InspectItemId = inspectItem.Id,                  // 检验项目Id
            FirstPiece = null,                          // 首末件标识
            IsSelfInspection = false,                   // 是否自检
            Picture1 = input.ImagePaths.FirstOrDefault(),                             // 图片1 
            Picture2 = input.ImagePaths.ElementAtOrDefault(1), // 图片2
            Picture3 = input.ImagePaths.ElementAtOrDefault(2), // 图片3
            SamplingQty = input.TotalSamplingQty,            // 抽检数
            LineId = input.LineId,                     // 产线Id
            Entries = new List<QmInspectEntry>(),
            BarcodeEntries = new List<QmInspectBarcodeEntry>(),
        };

        // 构建检验单明细
        inspect.Entries.AddRange(BuildQmInspectEntries(input.InspectEntryResults, inspectItem, inspect.Id));

        // 构建检验单条码
        inspect.BarcodeEntries.AddRange(BuildQmInspectBarcode(input.Barcodes, inspect.Id));

        // 事务
        using var uow = _inspectRep.RootContext.CreateContext(_inspectRep.Context.Ado.IsNoTran());

        // 代码添加
        await _inspectService.AddAsync(inspect);

        // 调用审批接口
        var execResult = await _inspectService.AuditAsync(new IdsInput
        {
            Ids = new(1) { inspect.Id }
        });

        // An audit failure throws before Commit, so the insert does not survive.
        if (!execResult.First().IsSuccess)
        {
            throw Oops.Bah(execResult.First().Message);
        }

        // Commit comes only after the audit has succeeded.
        uow.Commit();
    }

    #endregion

    #region 产线全检

    /// <summary>
    /// 扫描编码检查
    /// </summary>
    /// <returns></returns>
    [HttpGet("productScanCode")]
    public async Task<List<QmInspectDeskScanInfo>> ProductScanCode(string scanCode)
    {
        // The entry id is used only by the inbound-notice fallback; the order lookup below filters
        // by bill id alone.
        long? billId = null;
        long? billEntryId = null;

        // 扫描是否是条码
        var barcodeInfoList = new List<QmInspectDeskBarcodeInfo>();
        var barcode = await _inspectRep.Change<BdBarcode>().GetFirstAsync(u => u.Barcode == scanCode);
        if (barcode != null)
        {
            // On this desk a barcode is accepted only in the InventoryUnqualified status. Any
            // other status ends the scan with an error before any bill lookup.
            if (barcode.Status != BdBarcodeStatus.InventoryUnqualified)
            {
                throw Oops.Oh(L.Text["条码：{0} 非待检状态", barcode.Barcode]);
            }

            billId = barcode.LastExecBillId ?? barcode.SrcBillId;
            // Unlike the order-based scans, CurMiEntryId is not consulted here; the entry is the
            // last executed entry, else the source entry.
            billEntryId = barcode.LastExecBillEntryId ?? barcode.SrcBillEntryId;

            barcodeInfoList.Add(new QmInspectDeskBarcodeInfo
            {
                BarcodeId = barcode.Id,
                Barcode = barcode.Barcode,
                Qty = barcode.Qty,
                InspectQty = barcode.Qty,
                DefectReason = null
            });
        }

        // 扫描是否是制令单单据号
        var result = await _inspectRep.Change<PrdMi>().AsQueryable()
            .LeftJoin<BdMaterial>((t1, t2) => t1.MaterialId == t2.Id)
            .Where((t1, t2) => t1.DocumentStatus == DocumentStatus.Audited)
            .WhereIF(billId == null, (t1, t2) => t1.BillNo == scanCode || t1.EsBillNo == scanCode)
            .WhereIF(billId != null, (t1, t2) => t1.Id == billId)
            .Select((t1, t2) => new QmInspectDeskScanInfo
            {
                BillKey = "PrdMi",
                BillId = t1.Id,
                BillEntryId = null,
                BillNo = t1.BillNo,
                Qty = t1.Qty,
                MaterialId = t2.Id,
                MaterialNumber = t2.Number,
                MaterialName = t2.Name,
                MaterialSpecification = t2.Specification,
            }).ToListAsync();

        // 扫描是否是入库通知单单据号
        if (result.Count == 0)
        {
            // The order query above joins no entries, so each order gives one row with BillEntryId
            // null and the order's own quantity. This notice query runs only when no audited order
            // matched. A barcode's bill and entry ids are then tried as an inbound notice entry. A
            // bill number yields one row per notice entry, with that entry's material and
            // quantity.
            result = await _inspectRep.Change<StkInNotice>().AsQueryable()
                .LeftJoin<StkInNoticeEntry>((t1, t2) => t1.Id == t2.Id)
                .LeftJoin<BdMaterial>((t1, t2, t3) => t2.MaterialId == t3.Id)
                .Where((t1, t2, t3) => t1.DocumentStatus == DocumentStatus.Audited)
                .WhereIF(billId == null, (t1, t2, t3) => t1.BillNo == scanCode || t1.EsBillNo == scanCode)
                .WhereIF(billId != null, (t1, t2, t3) => t1.Id == billId && t2.EntryId == billEntryId)
                .Select((t1, t2, t3) => new QmInspectDeskScanInfo
                {
                    BillKey = "StkInNotice",
                    BillId = t1.Id,
                    BillEntryId = t2.EntryId,
                    BillNo = t1.BillNo,
                    Qty = t2.Qty,
                    MaterialId = t3.Id,
                    MaterialNumber = t3.Number,
                    MaterialName = t3.Name,
                    MaterialSpecification = t3.Specification,
                }).ToListAsync();
        }

        // Empty after both lookups means the code matched neither a barcode's bill nor an audited
        // order or notice number.
        if (result.Count == 0)
            throw Oops.Oh(L.Text["{0} 不是条码或者制令单、入库通知单单据编号", scanCode]);

        // As on the other desks, the barcode rides on the first row only.
        if (barcodeInfoList.Count > 0)
            result.First().BarcodeInfos = barcodeInfoList;

        return result;
    }

    /// <summary>
    /// 提交
    /// </summary>
    /// <returns></returns>
    [HttpPost("productSubmit")]
    public async Task ProductSubmit([FromBody] QmInspectDeskProductSubmitInput input)
    {
        var inspectItem = await GetInspectItem(input.InspectEntryResults);

        // The BillKey from the scanned row chooses the source. PrdMi reads only the order header
        // and leaves EntryId and Seq null; any other value reads an inbound notice header joined
        // to the entry named by BillEntryId. Both branches project to the same anonymous shape, so
        // one variable can hold either.
        var result = input.BillKey == "PrdMi" ?
            await _inspectRep.Change<PrdMi>().AsQueryable().Where(u => u.Id == input.BillId).Select((u) => new
            {
                BillKey = "PrdMi",
                u.Id,
                u.BillNo,
                u.OrderBillNo,
                EntryId = (long?)null,
                Seq = (int?)null,
                u.MaterialId,
                u.UnitId,
                u.BatchNo
            }).FirstAsync() :
            await _inspectRep.Change<StkInNotice>().AsQueryable()
            .LeftJoin<StkInNoticeEntry>((t1, t2) => t1.Id == t2.Id)
            .Where((t1, t2) => t1.Id == input.BillId && t2.EntryId == input.BillEntryId)
            .Select((t1, t2) => new
            {
                BillKey = "StkInNotice",
                t1.Id,
                t1.BillNo,
                t1.OrderBillNo,
                EntryId = (long?)t2.EntryId,
                Seq = (int?)t2.Seq,
                t2.MaterialId,
                t2.UnitId,
                t2.BatchNo
            }).FirstAsync();

        // Null here covers a missing order, a missing notice, or a notice with no entry under the
        // given entry id.
        if (result == null) throw Oops.Oh(L.Text["单据Id: {0}不存在", input.BillId]);

        // No operation applies to this check, so the operation fields are null and the finished
        // quantity is 0. The source fields come from whichever bill the projection read, so
        // SrcBillEntryId and SrcBillEntrySeq stay null when the source is an order.
        var inspect = new QmInspect
        {
            Id = YitIdHelper.NextId(),                     // 编码Id
            DocumentStatus = DocumentStatus.Draft,      // 单据状态
            Memo = null,                                // 备注
            BusinessType = QmInspectBusinessType.ProcessCheckWhole, // 业务类型
            CustomerId = null,                          // 客户Id
            SupplierId = null,                          // 供应商Id
            OperNo = null,               // 工序编号
            OperId = null,                     // 工序Id
            MaterialId = result.MaterialId,                 // 物料Id
            UnitId = result.UnitId,                         // 单位Id
            OperFinishQty = 0,      // 工序完工数量
            InspectQty = input.TotalInspectQty,           // 检验数量
            BatchNo = result.BatchNo,                       // 批次号
            OrderBillNo = result.OrderBillNo,             // 订单号
            SrcBillKey = result.BillKey,                       // 源单实体
            SrcBillNo = result.BillNo,                      // 源单编号
            SrcBillEntrySeq = result.Seq,              // 源单明细序号
            SrcBillId = result.Id,                          // 源单Id
            SrcBillEntryId = result.EntryId,           // 源单分录Id
            InspectType = inspectItem.InspectType,           // 检验类型
            InspectResult = input.InspectResult,             // 合格标识
            InspectHandle = input.InspectHandle,             // 不良处理方式
            InspectTime = DateTime.Now,                 // 检验日期
            QualifiedQty = input.TotalInspectQty - input.TotalUnqualifiedQty,          // 合格数量
            UnqualifiedQty = input.TotalUnqualifiedQty,          // 不合格数量
            ReworkQty = 0,                              // 返工数量
            ScrapQty = 0,                               // 报废数量
            InspectEmpId = input.InspectEmpId,                 // 检验人Id
            OperEmpId = null,                           // 操作员Id
            EquipmentId = null,                         // 设备Id
            OutSrcBillNo = null,                        // 外部单据号
            InspectItemId = inspectItem.Id,                  // 检验项目Id
            FirstPiece = null,                          // 首末件标识
            IsSelfInspection = false,                   // 是否自检
            Picture1 = input.ImagePaths.FirstOrDefault(),                             // 图片1 
            Picture2 = input.ImagePaths.ElementAtOrDefault(1), // 图片2
            Picture3 = input.ImagePaths.ElementAtOrDefault(2), // 图片3
            SamplingQty = input.TotalSamplingQty,            // 抽检数
            LineId = input.LineId,                     // 产线Id
            Entries = new List<QmInspectEntry>(),
            BarcodeEntries = new List<QmInspectBarcodeEntry>(),
        };

        // 构建检验单明细
        inspect.Entries.AddRange(BuildQmInspectEntries(input.InspectEntryResults, inspectItem, inspect.Id));

        // 构建检验单条码
        inspect.BarcodeEntries.AddRange(BuildQmInspectBarcode(input.Barcodes, inspect.Id));

        // 事务
        using var uow = _inspectRep.RootContext.CreateContext(_inspectRep.Context.Ado.IsNoTran());

        // 代码添加
        await _inspectService.AddAsync(inspect);

        // 调用审批接口
        var execResult = await _inspectService.AuditAsync(new IdsInput
        {
            Ids = new(1) { inspect.Id }
        });

        // A failed audit throws before Commit, leaving the line-check bill uncommitted.
        if (!execResult.First().IsSuccess)
        {
            throw Oops.Bah(execResult.First().Message);
        }

        // Commit follows only a successful audit.
        uow.Commit();
    }

    #endregion

    #region 来料检验

    /// <summary>
    /// 扫描编码检查
    /// </summary>
    /// <returns></returns>
    [HttpGet("receiveScanCode")]
    public async Task<List<QmInspectDeskScanInfo>> ReceiveScanCode(string scanCode)
    {
        // Both ids come from a barcode and narrow the receipt lookup below to that barcode's own
        // entry.
        long? billId = null;
        long? billEntryId = null;

        // 扫描是否是条码
        var barcodeInfoList = new List<QmInspectDeskBarcodeInfo>();
        var barcode = await _inspectRep.Change<BdBarcode>().GetFirstAsync(u => u.Barcode == scanCode);
        if (barcode != null)
        {
            // As on the line check, only a barcode in InventoryUnqualified status is accepted.
            if (barcode.Status != BdBarcodeStatus.InventoryUnqualified)
            {
                throw Oops.Oh(L.Text["条码：{0} 非待检状态", barcode.Barcode]);
            }

            // The last executed bill and entry take precedence over the source ones. The pair must
            // name an entry of an audited receipt below, or the scan fails.
            billId = barcode.LastExecBillId ?? barcode.SrcBillId;
            billEntryId = barcode.LastExecBillEntryId ?? barcode.SrcBillEntryId;

            barcodeInfoList.Add(new QmInspectDeskBarcodeInfo
            {
                BarcodeId = barcode.Id,
                Barcode = barcode.Barcode,
                Qty = barcode.Qty,
                InspectQty = barcode.Qty,
                DefectReason = null
            });
        }

        // 扫描是否是单据号
        var result = await _inspectRep.Change<StkReceive>().AsQueryable()
            .LeftJoin<StkReceiveEntry>((t1, t2) => t1.Id == t2.Id)
            .LeftJoin<BdMaterial>((t1, t2, t3) => t2.MaterialId == t3.Id)
            .Where((t1, t2, t3) => t1.DocumentStatus == DocumentStatus.Audited)
            .WhereIF(billId == null, (t1, t2, t3) => t1.BillNo == scanCode || t1.EsBillNo == scanCode)
            .WhereIF(billId != null, (t1, t2, t3) => t1.Id == billId && t2.EntryId == billEntryId)
            .Select((t1, t2, t3) => new QmInspectDeskScanInfo
            {
                BillKey = "StkReceive",
                BillId = t1.Id,
                BillEntryId = t2.EntryId,
                BillNo = t1.BillNo,
                Qty = t2.Qty,
                MaterialId = t3.Id,
                MaterialNumber = t3.Number,
                MaterialName = t3.Name,
                MaterialSpecification = t3.Specification,
            }).ToListAsync();

        // Each matched receipt entry gives one row with that entry's quantity and material; a
        // scanned bill number can therefore return several rows.
        if (result.Count == 0)
            throw Oops.Oh(L.Text["{0} 不是条码或者收货单单据编号", scanCode]);

        if (barcodeInfoList.Count > 0)
            result.First().BarcodeInfos = barcodeInfoList;

        return result;
    }

    /// <summary>
    /// 提交
    /// </summary>
    /// <returns></returns>
    [HttpPost("receiveSubmit")]
    public async Task ReceiveSubmit([FromBody] QmInspectDeskReceiveSubmitInput input)
    {
        // Same flow as the other submits, with the receipt and its entry as the source.
        var inspectItem = await GetInspectItem(input.InspectEntryResults);

        // The receipt header supplies customer, supplier and bill number; the entry is fetched
        // separately by its EntryId.
        var receive = await _inspectRep.Change<StkReceive>().AsQueryable().Where(u => u.Id == input.BillId).FirstAsync();
        if (receive == null) throw Oops.Oh(L.Text["收货单Id: {0}不存在", input.BillId]);

        var receiveEntry = await _inspectRep.Change<StkReceiveEntry>().AsQueryable().Where(u => u.EntryId == input.BillEntryId).FirstAsync();
        if (receiveEntry == null) throw Oops.Oh(L.Text["收货单分录Id: {0}不存在", input.BillEntryId]);

        // Customer and supplier come from the receipt header; material, unit, batch and Seq come
        // from its entry. Order number and line stay null, and there is no operation, so the
        // finished quantity is 0.
        var inspect = new QmInspect
        {
            Id = YitIdHelper.NextId(),                     // 编码Id
            DocumentStatus = DocumentStatus.Draft,      // 单据状态
            Memo = null,                                // 备注
            BusinessType = QmInspectBusinessType.IncomingInspection, // 业务类型
            CustomerId = receive.CustomerId,                          // 客户Id
            SupplierId = receive.SupplierId,                          // 供应商Id
            OperNo = null,               // 工序编号
            OperId = null,                     // 工序Id
            MaterialId = receiveEntry.MaterialId,                 // 物料Id
            UnitId = receiveEntry.UnitId,                         // 单位Id
            OperFinishQty = 0,      // 工序完工数量
            InspectQty = input.TotalInspectQty,           // 检验数量
            BatchNo = receiveEntry.BatchNo,                       // 批次号
            OrderBillNo = null,             // 订单号
            SrcBillKey = "StkReceive",                       // 源单实体
            SrcBillNo = receive.BillNo,                      // 源单编号
            SrcBillEntrySeq = receiveEntry.Seq,              // 源单明细序号
            SrcBillId = receive.Id,                          // 源单Id
            SrcBillEntryId = receiveEntry.EntryId,           // 源单分录Id
            InspectType = inspectItem.InspectType,           // 检验类型
            InspectResult = input.InspectResult,             // 合格标识
            InspectHandle = input.InspectHandle,             // 不良处理方式
            InspectTime = DateTime.Now,                 // 检验日期
            QualifiedQty = input.TotalInspectQty - input.TotalUnqualifiedQty,          // 合格数量
            UnqualifiedQty = input.TotalUnqualifiedQty,          // 不合格数量
            ReworkQty = 0,                              // 返工数量
            ScrapQty = 0,                               // 报废数量
            InspectEmpId = input.InspectEmpId,                 // 检验人Id
            OperEmpId = null,                           // 操作员Id
            EquipmentId = null,                         // 设备Id
            OutSrcBillNo = null,                        // 外部单据号
            InspectItemId = inspectItem.Id,                  // 检验项目Id
            FirstPiece = null,                          // 首末件标识
            IsSelfInspection = false,                   // 是否自检
            Picture1 = input.ImagePaths.FirstOrDefault(),                             // 图片1 
            Picture2 = input.ImagePaths.ElementAtOrDefault(1), // 图片2
            Picture3 = input.ImagePaths.ElementAtOrDefault(2), // 图片3
            SamplingQty = input.TotalSamplingQty,            // 抽检数
            LineId = null,                     // 产线Id
            Entries = new List<QmInspectEntry>(),
            BarcodeEntries = new List<QmInspectBarcodeEntry>(),
        };

        // 构建检验单明细
        inspect.Entries.AddRange(BuildQmInspectEntries(input.InspectEntryResults, inspectItem, inspect.Id));

        // 构建检验单条码
        inspect.BarcodeEntries.AddRange(BuildQmInspectBarcode(input.Barcodes, inspect.Id));

        // 事务
        using var uow = _inspectRep.RootContext.CreateContext(_inspectRep.Context.Ado.IsNoTran());

        // 代码添加
        await _inspectService.AddAsync(inspect);

        // 调用审批接口
        var execResult = await _inspectService.AuditAsync(new IdsInput
        {
            Ids = new(1) { inspect.Id }
        });

        // An audit failure throws before Commit, so the incoming-check bill is not kept.
        if (!execResult.First().IsSuccess)
        {
            throw Oops.Bah(execResult.First().Message);
        }

        // Commit only after the audit has succeeded.
        uow.Commit();
    }

    #endregion

    #region 发货检验

    /// <summary>
    /// 扫描编码检查
    /// </summary>
    /// <returns></returns>
    [HttpGet("shipmentScanCode")]
    public async Task<List<QmInspectDeskScanInfo>> ShipmentScanCode(string scanCode)
    {
        // Both are set only from a barcode and narrow the outbound notice lookup to one entry.
        long? billId = null;
        long? billEntryId = null;

        // 扫描是否是条码
        var barcodeInfoList = new List<QmInspectDeskBarcodeInfo>();
        var barcode = await _inspectRep.Change<BdBarcode>().GetFirstAsync(u => u.Barcode == scanCode);
        if (barcode != null)
        {
            // Only a barcode in InventoryUnqualified status is accepted here as well.
            if (barcode.Status != BdBarcodeStatus.InventoryUnqualified)
            {
                throw Oops.Oh(L.Text["条码：{0} 非待检状态", barcode.Barcode]);
            }

            // Bill and entry both prefer the last executed bill, else the source bill, so they
            // name one audited outbound notice entry.
            billId = barcode.LastExecBillId ?? barcode.SrcBillId;
            billEntryId = barcode.LastExecBillEntryId ?? barcode.SrcBillEntryId;

            barcodeInfoList.Add(new QmInspectDeskBarcodeInfo
            {
                BarcodeId = barcode.Id,
                Barcode = barcode.Barcode,
                Qty = barcode.Qty,
                InspectQty = barcode.Qty,
                DefectReason = null
            });
        }

        // 扫描是否是单据号
        var result = await _inspectRep.Change<StkOutNotice>().AsQueryable()
            .LeftJoin<StkOutNoticeEntry>((t1, t2) => t1.Id == t2.Id)
            .LeftJoin<BdMaterial>((t1, t2, t3) => t2.MaterialId == t3.Id)
            .Where((t1, t2, t3) => t1.DocumentStatus == DocumentStatus.Audited)
            .WhereIF(billId == null, (t1, t2, t3) => t1.BillNo == scanCode || t1.EsBillNo == scanCode)
            .WhereIF(billId != null, (t1, t2, t3) => t1.Id == billId && t2.EntryId == billEntryId)
            .Select((t1, t2, t3) => new QmInspectDeskScanInfo
            {
                BillKey = "StkOutNotice",
                BillId = t1.Id,
                BillEntryId = t2.EntryId,
                BillNo = t1.BillNo,
                Qty = t2.Qty,
                MaterialId = t3.Id,
                MaterialNumber = t3.Number,
                MaterialName = t3.Name,
                MaterialSpecification = t3.Specification,
            }).ToListAsync();

        // Empty means the code matched neither a barcode on an audited notice entry nor an audited
        // outbound notice number.
        if (result.Count == 0)
            throw Oops.Oh(L.Text["{0} 不是条码或者出库通知单单据编号", scanCode]);

        if (barcodeInfoList.Count > 0)
            result.First().BarcodeInfos = barcodeInfoList;

        return result;
    }

    /// <summary>
    /// 提交
    /// </summary>
    /// <returns></returns>
    [HttpPost("shipmentSubmit")]
    public async Task ShipmentSubmit([FromBody] QmInspectDeskShipmentSubmitInput input)
    {
        // Same flow as the other submits, with the outbound notice and its entry as the source.
        var inspectItem = await GetInspectItem(input.InspectEntryResults);

        // The header supplies customer, supplier, order number and bill number; the entry is
        // fetched by its EntryId alone.
        var outNotice = await _inspectRep.Change<StkOutNotice>().AsQueryable().Where(u => u.Id == input.BillId).FirstAsync();
        if (outNotice == null) throw Oops.Oh(L.Text["出库通知单Id: {0}不存在", input.BillId]);

        var outNoticeEntry = await _inspectRep.Change<StkOutNoticeEntry>().AsQueryable().Where(u => u.EntryId == input.BillEntryId).FirstAsync();
        if (outNoticeEntry == null) throw Oops.Oh(L.Text["出库通知单分录Id: {0}不存在", input.BillEntryId]);

        // Customer, supplier and order number come from the notice header; material, unit, batch
        // and Seq come from the notice entry. No operation or line applies, so those fields are
        // null and the finished quantity is 0.
        var inspect = new QmInspect
        {
            Id = YitIdHelper.NextId(),                     // 编码Id
            DocumentStatus = DocumentStatus.Draft,      // 单据状态
            Memo = null,                                // 备注
            BusinessType = QmInspectBusinessType.ShipmentInspection, // 业务类型
            CustomerId = outNotice.CustomerId,                          // 客户Id
            SupplierId = outNotice.SupplierId,                          // 供应商Id
            OperNo = null,               // 工序编号
            OperId = null,                     // 工序Id
            MaterialId = outNoticeEntry.MaterialId,                 // 物料Id
            UnitId = outNoticeEntry.UnitId,                         // 单位Id
            OperFinishQty = 0,      // 工序完工数量
            InspectQty = input.TotalInspectQty,           // 检验数量
            BatchNo = outNoticeEntry.BatchNo,                       // 批次号
            OrderBillNo = outNotice.OrderBillNo,             // 订单号
            SrcBillKey = "StkOutNotice",                       // 源单实体
            SrcBillNo = outNotice.BillNo,                      // 源单编号
            SrcBillEntrySeq = outNoticeEntry.Seq,              // 源单明细序号
            SrcBillId = outNotice.Id,                          // 源单Id
            SrcBillEntryId = outNoticeEntry.EntryId,           // 源单分录Id
            InspectType = inspectItem.InspectType,           // 检验类型
            InspectResult = input.InspectResult,             // 合格标识
            InspectHandle = input.InspectHandle,             // 不良处理方式
            InspectTime = DateTime.Now,                 // 检验日期
            QualifiedQty = input.TotalInspectQty - input.TotalUnqualifiedQty,          // 合格数量
            UnqualifiedQty = input.TotalUnqualifiedQty,          // 不合格数量
            ReworkQty = 0,                              // 返工数量
            ScrapQty = 0,                               // 报废数量
            InspectEmpId = input.InspectEmpId,                 // 检验人Id
            OperEmpId = null,                           // 操作员Id
            EquipmentId = null,                         // 设备Id
            OutSrcBillNo = null,                        // 外部单据号
            InspectItemId = inspectItem.Id,                  // 检验项目Id
            FirstPiece = null,                          // 首末件标识
            IsSelfInspection = false,                   // 是否自检
            Picture1 = input.ImagePaths.FirstOrDefault(),                             // 图片1 
            Picture2 = input.ImagePaths.ElementAtOrDefault(1), // 图片2
            Picture3 = input.ImagePaths.ElementAtOrDefault(2), // 图片3
            SamplingQty = input.TotalSamplingQty,            // 抽检数
            LineId = null,                     // 产线Id
            Entries = new List<QmInspectEntry>(),
            BarcodeEntries = new List<QmInspectBarcodeEntry>(),
        };

        // 构建检验单明细
        inspect.Entries.AddRange(BuildQmInspectEntries(input.InspectEntryResults, inspectItem, inspect.Id));

        // 构建检验单条码
        inspect.BarcodeEntries.AddRange(BuildQmInspectBarcode(input.Barcodes, inspect.Id));

        // 事务
        using var uow = _inspectRep.RootContext.CreateContext(_inspectRep.Context.Ado.IsNoTran());

        // 代码添加
        await _inspectService.AddAsync(inspect);

        // 调用审批接口
        var execResult = await _inspectService.AuditAsync(new IdsInput
        {
            Ids = new(1) { inspect.Id }
        });

        // A failed audit throws its message before Commit, so the shipment bill is not kept.
        if (!execResult.First().IsSuccess)
        {
            throw Oops.Bah(execResult.First().Message);
        }

        // Commit only once the audit has reported success.
        uow.Commit();
    }

    #endregion
}
