using RenneVik.Enums;
using RenneVik.Request;

namespace RenneVik.Earthwork.Request;

/// <summary>
/// 土方运输日志分页请求
/// </summary>
public class PageHaulingLogRequest : PageRequest
{
}

/// <summary>
/// 土方运输日志列表请求
/// </summary>
public class ListHaulingLogRequest
{
}

/// <summary>
/// 土方运输日志主键请求
/// </summary>
public class KeyHaulingLogRequest
{
    /// <summary>主键</summary>
    public long Id { get; set; }
}

/// <summary>
/// 设置土方运输日志请求
/// </summary>
public class SetHaulingLogRequest
{
    /// <summary>主键，0 表示新增</summary>
    public long Id { get; set; }

    /// <summary>土方车 Id</summary>
    public long TruckId { get; set; }

    /// <summary>业务类型</summary>
    public TransportCategory Category { get; set; }

    /// <summary>是否确认</summary>
    public bool IsComfirm { get; set; }

    /// <summary>上游区域工作日志 Id</summary>
    public long UpTruckLogId { get; set; }

    /// <summary>上游区域 Id</summary>
    public long UpAreaId { get; set; }

    /// <summary>上游坐标</summary>
    public string UpPosition { get; set; }

    /// <summary>上游区域进入时间</summary>
    public DateTime UpInTime { get; set; }

    /// <summary>上游区域离开时间</summary>
    public DateTime UpOutTime { get; set; }

    /// <summary>下游区域工作日志 Id</summary>
    public long DownTruckLogId { get; set; }

    /// <summary>下游区域 Id</summary>
    public long DownAreaId { get; set; }

    /// <summary>下游坐标</summary>
    public string DownPosition { get; set; }

    /// <summary>下游区域进入时间</summary>
    public DateTime DownInTime { get; set; }

    /// <summary>下游区域离开时间</summary>
    public DateTime DownOutTime { get; set; }

    /// <summary>业务周期时间（秒）</summary>
    public long Duration { get; set; }

    /// <summary>车辆容积（立方）</summary>
    public decimal Volume { get; set; }

    /// <summary>是否有效</summary>
    public bool IsValid { get; set; }

    /// <summary>运距（KM）</summary>
    public decimal Distance { get; set; }

    /// <summary>运距油耗（L）</summary>
    public decimal Totaloil { get; set; }

    /// <summary>解析是否完成</summary>
    public bool IsFinish { get; set; }

    /// <summary>所属所有者 Id</summary>
    public long OwnerId { get; set; }

    /// <summary>所属项目</summary>
    public long ProjectId { get; set; }

    /// <summary>备注</summary>
    public string Notes { get; set; }
}

/// <summary>
/// 按日期筛选作业面数据的分页请求
/// </summary>
public class DateFilterRequest : PageRequest
{
    /// <summary>作业面 Id</summary>
    public long WorkAreaId { get; set; }

    /// <summary>筛选方式（<see cref="DateFilterType"/>）：0 按日期范围，1 按 MinDate 所在月份</summary>
    public int Type { get; set; }

    /// <summary>开始日期（按月筛选时取其月份）</summary>
    public DateTime? MinDate { get; set; }

    /// <summary>结束日期</summary>
    public DateTime? MaxDate { get; set; }
}

/// <summary>
/// 作业轨迹分页请求
/// </summary>
public class PageTrackFilterRequest : PageRequest
{
    /// <summary>作业面 Id</summary>
    public long WorkAreaId { get; set; }

    /// <summary>开始时间</summary>
    public DateTime? MinDate { get; set; }

    /// <summary>结束时间</summary>
    public DateTime? MaxDate { get; set; }
}
