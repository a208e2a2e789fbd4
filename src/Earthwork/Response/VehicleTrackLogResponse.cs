namespace RenneVik.Earthwork.Response;

/// <summary>
/// 车辆行驶轨迹列表项
/// </summary>
public class VehicleTrackLogItemResponse
{
    /// <summary>主键</summary>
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

/// <summary>
/// 车辆行驶轨迹
/// </summary>
public class VehicleTrackLogResponse : VehicleTrackLogItemResponse
{
}

/// <summary>
/// 待拉取轨迹的设备与时间窗
/// </summary>
public class AnalyzeVehicleTrackLogResponse
{
    /// <summary>土方车 Id</summary>
    public long Id { get; set; }

    /// <summary>GPS 设备号</summary>
    public string DeviceId { get; set; }

    /// <summary>开始时间</summary>
    public DateTime BeginDate { get; set; }

    /// <summary>结束时间</summary>
    public DateTime EndDate { get; set; }
}
