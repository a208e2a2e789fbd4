using RenneVik.Request;

namespace RenneVik.Earthwork.Request;

/// <summary>
/// 作业面统计分页请求
/// </summary>
public class PageWorkAreaStatsRequest : PageRequest
{
    /// <summary>业务类型筛选，空表示全部；含 -1024（未指定）也表示全部</summary>
    public List<RenneVik.Enums.WorkAreaCategory> Category { get; set; } = [];

    /// <summary>筛选方式：0 按日期范围，1 按 MinDate 所在月份</summary>
    public int Type { get; set; }

    /// <summary>开始日期（按月筛选时取其月份）</summary>
    public DateTime? MinDate { get; set; }

    /// <summary>结束日期</summary>
    public DateTime? MaxDate { get; set; }
}

/// <summary>
/// 区域统计列表请求
/// </summary>
public class ListWorkAreaStatsRequest
{
}

/// <summary>
/// 区域统计主键请求
/// </summary>
public class KeyWorkAreaStatsRequest
{
    /// <summary>主键</summary>
    public long Id { get; set; }
}

/// <summary>
/// 设置区域统计请求
/// </summary>
public class SetWorkAreaStatsRequest
{
    /// <summary>主键，0 表示新增</summary>
    public long Id { get; set; }

    /// <summary>作业面 Id</summary>
    public long WAId { get; set; }

    /// <summary>统计日期</summary>
    public DateTime StatDate { get; set; }

    /// <summary>业务类型</summary>
    public RenneVik.Enums.WorkAreaCategory Category { get; set; }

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
