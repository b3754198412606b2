/*
 * Base for barcode generators: a subclass decides which barcodes a bill needs and how made
 * quantities are recalculated. Build numbers the new barcodes from the rule matching modelKey and
 * saves both the rule and the barcodes.
 */
using Microsoft.Extensions.DependencyInjection;

namespace Lanvirex.Application;

/// <summary>
/// 条码生成服务基类：子类按单据生成条码，基类按条码编码规则编号并保存
/// </summary>
public abstract class BdBaseBarcodeBuildService
{
    protected IServiceProvider ServiceProvider { get; }
    protected SqlSugarRepository<BdBarcodeCodeRule> BarcodeCodeRuleRep { get; }

    protected BdBaseBarcodeBuildService(IServiceProvider serviceProvider)
    {
        ServiceProvider = serviceProvider;
        BarcodeCodeRuleRep = serviceProvider.GetRequiredService<SqlSugarRepository<BdBarcodeCodeRule>>();
    }

    public abstract List<BdBarcode> CreateNewBarcodes(string modelKey, List<ComboId> comboIds);

    public abstract void ReCalcMadeQty(string modelKey, List<ComboId> comboIds);

    public abstract List<(ComboId, decimal)> GetCanMakeQty(string modelKey, List<ComboId> comboIds);

    /// <summary>
    /// 生成条码：编号、保存，并重算已生成数量，返回生成的条码数
    /// </summary>
    public virtual long Build(string modelKey, List<ComboId> comboIds)
    {
        var rule = BarcodeCodeRuleRep.GetFirst(u => u.FuncKey == modelKey)
                   ?? throw Oops.Oh(L.Text["条码编码规则[{0}]不存在", modelKey]);
        var barcodes = CreateNewBarcodes(modelKey, comboIds);
        foreach (var barcode in barcodes)
            barcode.Barcode = rule.Prefix + (++rule.LastSerialNo).ToString().PadLeft(rule.SerialLength, '0');

        // The rule is saved even when no barcodes were created.
        BarcodeCodeRuleRep.Update(rule);
        BarcodeCodeRuleRep.Change<BdBarcode>().InsertRange(barcodes);
        ReCalcMadeQty(modelKey, comboIds);
        return barcodes.Count;
    }
}
