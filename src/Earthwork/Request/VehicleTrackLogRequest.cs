using RenneVik.Request;

namespace RenneVik.Earthwork.Request;

/// <summary>
/// 车辆行驶轨迹分页请求
/// </summary>
public class PageVehicleTrackLogRequest : PageRequest
{
}

/// <summary>
/// 车辆行驶轨迹列表请求
/// </summary>
public class ListVehicleTrackLogRequest
{
}

/// <summary>
/// 车辆行驶轨迹主键请求
/// </summary>
public class KeyVehicleTrackLogRequest
{
    /// <summary>主键</summary>
    public long Id { get; set; }
}

/// <summary>
/// 设置车辆行驶轨迹请求
/// </summary>
public class SetVehicleTrackLogRequest
{
    /// <summary>主键，0 表示新增</summary>
    public long Id { get; set; }

    /// <summary>设备序列号</summary>
    public string DeviceId { get; set; }

    /// <summary>位置更新时间（Unix 毫秒）</summary>
    public long UpdateTime { get; set; }

    /// <summary>纬度</summary>
    public double Callat { get; set; }

    /// <summary>经度</summary>
    public double Callon { get; set; }

    /// <summary>速度</summary>
    public double Speed { get; set; }

    /// <summary>油量1</summary>
    public int Ad0 { get; set; }

    /// <summary>油量2</summary>
    public int Ad1 { get; set; }
}
