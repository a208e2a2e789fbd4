using NetTopologySuite.Geometries;
using RenneVik.Request;

namespace RenneVik.Earthwork.Request;

/// <summary>
/// 土方车工作日志分页请求
/// </summary>
public class PageTruckLogRequest : PageRequest
{
}

/// <summary>
/// 土方车工作日志列表请求
/// </summary>
public class ListTruckLogRequest
{
}

/// <summary>
/// 土方车工作日志主键请求
/// </summary>
public class KeyTruckLogRequest
{
    /// <summary>主键</summary>
    public long Id { get; set; }
}

/// <summary>
/// 设置土方车工作日志请求
/// </summary>
public class SetTruckLogRequest
{
    /// <summary>主键，0 表示新增</summary>
    public long Id { get; set; }

    /// <summary>土方车 Id</summary>
    public long TruckId { get; set; }

    /// <summary>进入时间</summary>
    public DateTime InTime { get; set; }

    /// <summary>离开时间</summary>
    public DateTime OutTime { get; set; }

    /// <summary>区域 Id</summary>
    public long AreaId { get; set; }

    /// <summary>是否有效</summary>
    public bool IsValid { get; set; }

    /// <summary>所属所有者 Id</summary>
    public long OwnerId { get; set; }

    /// <summary>所属项目</summary>
    public long ProjectId { get; set; }

    /// <summary>备注</summary>
    public string Notes { get; set; }
}

/// <summary>
/// 车辆位置请求
/// </summary>
public class SetTruckPositionRequest
{
    /// <summary>车辆标识：土方车 Id、车牌号、GPS 编号或资产编号</summary>
    public string TruckKey { get; set; }

    /// <summary>位置（经度 X，纬度 Y）</summary>
    public Point Location { get; set; }

    /// <summary>定位时间</summary>
    public DateTime Time { get; set; }
}
