namespace RenneVik.Earthwork.Gps51.Response;

/// <summary>
/// 设备在时间段内的轨迹
/// </summary>
public class TrackResult
{
    /// <summary>
    /// 轨迹点，按时间先后
    /// </summary>
    public List<TrackItem> Record { get; set; }
}

/// <summary>
/// 一个轨迹点
/// </summary>
public class TrackItem
{
    /// <summary>
    /// 定位时间（Unix 毫秒）
    /// </summary>
    public long UpdateTime { get; set; }

    /// <summary>
    /// 纬度
    /// </summary>
    public double Callat { get; set; }

    /// <summary>
    /// 经度
    /// </summary>
    public double Callon { get; set; }

    /// <summary>
    /// 速度（km/h）
    /// </summary>
    public double Speed { get; set; }

    /// <summary>
    /// 油量1（升）
    /// </summary>
    public int Ad0 { get; set; }

    /// <summary>
    /// 油量2（升）
    /// </summary>
    public int Ad1 { get; set; }
}
