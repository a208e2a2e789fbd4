using NetTopologySuite.Geometries;
using RenneVik.Enums;

namespace RenneVik.Earthwork.Response;

/// <summary>
/// 土方运输日志列表项
/// </summary>
public class HaulingLogItemResponse
{
    /// <summary>主键</summary>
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

    /// <summary>创建人</summary>
    public long CreateBy { get; set; }

    /// <summary>创建日期</summary>
    public DateTime CreateTime { get; set; }
}

/// <summary>
/// 土方运输日志详情（含运输轨迹）
/// </summary>
public class HaulingLogResponse : HaulingLogItemResponse
{
    /// <summary>运输轨迹</summary>
    public LineString Tracks { get; set; }
}

/// <summary>
/// 待解析轨迹与运距/油耗的运输记录
/// </summary>
public class AnalyzeHaulingLogResponse
{
    /// <summary>运输日志 Id</summary>
    public long Id { get; set; }

    /// <summary>GPS编号</summary>
    public string GpsNo { get; set; }

    /// <summary>上游区域进入时间</summary>
    public DateTime UpInTime { get; set; }

    /// <summary>下游区域离开时间</summary>
    public DateTime DownOutTime { get; set; }
}

/// <summary>
/// 作业流水
/// </summary>
public class WorkflowResponse
{
    /// <summary>运输日志 Id</summary>
    public long Id { get; set; }

    /// <summary>车牌号</summary>
    public string Number { get; set; }

    /// <summary>工程量（方）</summary>
    public decimal Volume { get; set; }

    /// <summary>进入作业面时间</summary>
    public DateTime InTime { get; set; }

    /// <summary>离开作业面时间</summary>
    public DateTime OutTime { get; set; }
}

/// <summary>
/// 作业轨迹
/// </summary>
public class WorkTrajectoryResponse
{
    /// <summary>运输日志 Id</summary>
    public long Id { get; set; }

    /// <summary>GPS编号</summary>
    public string DeviceId { get; set; }

    /// <summary>车牌号</summary>
    public string Number { get; set; }

    /// <summary>工程量（方）</summary>
    public decimal Volume { get; set; }

    /// <summary>运距（KM）</summary>
    public decimal Distance { get; set; }

    /// <summary>油耗（L）</summary>
    public decimal Totaloil { get; set; }

    /// <summary>运输轨迹</summary>
    public LineString Tracks { get; set; }
}
