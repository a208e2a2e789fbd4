using System.ComponentModel;
using MiniExcelLibs.Attributes;
using RenneVik.Request;
using WorkAreaCategory = RenneVik.Enums.WorkAreaCategory;

namespace RenneVik.Earthwork.Response;

/// <summary>
/// 区域统计列表项
/// </summary>
public class WorkAreaStatsItemResponse
{
    /// <summary>主键</summary>
    public long Id { get; set; }

    /// <summary>作业面 Id</summary>
    public long WAId { get; set; }

    /// <summary>统计日期</summary>
    public DateTime StatDate { get; set; }

    /// <summary>业务类型</summary>
    public WorkAreaCategory Category { get; set; }

    /// <summary>台班</summary>
    public int SiftNum { get; set; }

    /// <summary>车次</summary>
    public int TrainNumber { get; set; }

    /// <summary>总里程（KM）</summary>
    public decimal TotalMileage { get; set; }

    /// <summary>总油耗（L）</summary>
    public decimal Totaloil { get; set; }

    /// <summary>作业量（m3）</summary>
    public decimal TotalVolume { get; set; }
}

/// <summary>
/// 区域统计
/// </summary>
public class WorkAreaStatsResponse : WorkAreaStatsItemResponse
{
}

/// <summary>
/// 作业面统计汇总
/// </summary>
public class WorkAreaSumStatResponse
{
    /// <summary>台班</summary>
    public int SiftNum { get; set; }

    /// <summary>总里程（KM）</summary>
    public decimal TotalMileage { get; set; }

    /// <summary>总油耗（L）</summary>
    public decimal Totaloil { get; set; }

    /// <summary>各业务类型的作业量</summary>
    public List<ValueText<WorkAreaCategory, decimal>> CategoryVolume { get; set; }

    /// <summary>每日油耗</summary>
    public IEnumerable<ValueText<DateTime, decimal>> OilItems { get; set; }

    /// <summary>每日作业量</summary>
    public IEnumerable<ValueText<DateTime, decimal>> VolumeItems { get; set; }
}

/// <summary>
/// 某业务类型的统计
/// </summary>
public class CategoryStatItemResponse
{
    /// <summary>车次</summary>
    public int TrainNumber { get; set; }

    /// <summary>总里程（KM）</summary>
    public decimal TotalMileage { get; set; }

    /// <summary>总油耗（L）</summary>
    public decimal Totaloil { get; set; }

    /// <summary>作业量（m3）</summary>
    public decimal TotalVolume { get; set; }
}

/// <summary>
/// 作业面统计分页项（卸载：以本作业面为下游的运输；装载：以本作业面为上游的运输）
/// </summary>
public class WorkAreaStatPageResponse
{
    /// <summary>作业面 Id</summary>
    [DisplayName("作业面ID")]
    public long Id { get; set; }

    /// <summary>作业面名称</summary>
    [DisplayName("作业面")]
    public string WorkAreaName { get; set; }

    /// <summary>作业大区名称</summary>
    [DisplayName("作业大区")]
    public string AreaName { get; set; }

    /// <summary>卸载里程（KM）</summary>
    [DisplayName("卸载里程(KM)")]
    public decimal BackUpTotalMileage { get; set; }

    /// <summary>卸载油耗（L）</summary>
    [DisplayName("卸载油耗(L)")]
    public decimal BackUpTotaloil { get; set; }

    /// <summary>卸载方量（m3）</summary>
    [DisplayName("卸载方量(m3)")]
    public decimal BackUpTotalVolume { get; set; }

    /// <summary>装载里程（KM）</summary>
    [DisplayName("装载里程(KM)")]
    public decimal BackDownTotalMileage { get; set; }

    /// <summary>装载油耗（L）</summary>
    [DisplayName("装载油耗(L)")]
    public decimal BackDownTotaloil { get; set; }

    /// <summary>装载方量（m3）</summary>
    [DisplayName("装载方量(m3)")]
    public decimal BackDownTotalVolume { get; set; }

    /// <summary>车次</summary>
    [DisplayName("车次")]
    public int TrainNumber { get; set; }

    /// <summary>总里程（KM）</summary>
    [DisplayName("总里程(KM)")]
    public decimal TotalMileage { get; set; }

    /// <summary>总油耗（L）</summary>
    [DisplayName("总油耗(L)")]
    public decimal Totaloil { get; set; }

    /// <summary>总方量（m3）</summary>
    [DisplayName("总方量(m3)")]
    public decimal TotalVolume { get; set; }

    /// <summary>各业务类型的统计（导出时不作为列）</summary>
    [ExcelIgnore]
    public List<ValueText<WorkAreaCategory, CategoryStatItemResponse>> CategoryStatItems { get; set; } = [];
}

/// <summary>
/// 作业面统计概要导出行
/// </summary>
public class ExportWorkAreaStatSummaryResponse : WorkAreaStatPageResponse
{
}

/// <summary>
/// 作业面统计明细导出行（每作业面每业务类型一行，多类型时另有类型 -1024 的合计行）
/// </summary>
public class ExportWorkAreaStatDetailResponse
{
    /// <summary>作业面 Id</summary>
    [DisplayName("作业面ID")]
    public long Id { get; set; }

    /// <summary>作业面名称</summary>
    [DisplayName("作业面")]
    public string WorkAreaName { get; set; }

    /// <summary>作业大区名称</summary>
    [DisplayName("作业大区")]
    public string AreaName { get; set; }

    /// <summary>业务类型，-1024 表示合计</summary>
    [DisplayName("业务类型")]
    public WorkAreaCategory Category { get; set; }

    /// <summary>车次</summary>
    [DisplayName("车次")]
    public int TrainNumber { get; set; }

    /// <summary>总里程（KM）</summary>
    [DisplayName("总里程(KM)")]
    public decimal TotalMileage { get; set; }

    /// <summary>总油耗（L）</summary>
    [DisplayName("总油耗(L)")]
    public decimal Totaloil { get; set; }

    /// <summary>作业量（m3）</summary>
    [DisplayName("作业量(m3)")]
    public decimal TotalVolume { get; set; }
}
