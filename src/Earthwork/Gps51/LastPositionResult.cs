namespace RenneVik.Earthwork.Gps51;

/// <summary>
/// 设备的最后位置
/// </summary>
public class LastPositionResult
{
    /// <summary>
    /// 设备号
    /// </summary>
    public string DeviceId { get; set; }

    /// <summary>
    /// 经度
    /// </summary>
    public double Callon { get; set; }

    /// <summary>
    /// 纬度
    /// </summary>
    public double Callat { get; set; }

    /// <summary>
    /// 海拔（米）
    /// </summary>
    public double Altitude { get; set; }

    /// <summary>
    /// 方向（度）
    /// </summary>
    public double Course { get; set; }

    /// <summary>
    /// 速度（km/h）
    /// </summary>
    public double Speed { get; set; }

    /// <summary>
    /// 油量（升）
    /// </summary>
    public double Totaloil { get; set; }

    /// <summary>
    /// 是否在行驶：0 停止，1 行驶
    /// </summary>
    public int Moving { get; set; }

    /// <summary>
    /// 定位时间
    /// </summary>
    public DateTime ValidPositionTime { get; set; }
}
