namespace RenneVik.Earthwork.Gps51.Request;

/// <summary>
/// 查询设备在时间段内的轨迹
/// </summary>
public class TrackRequest
{
    /// <summary>
    /// 设备号
    /// </summary>
    public string DeviceId { get; set; }

    /// <summary>
    /// 开始时间
    /// </summary>
    public DateTime BeginDate { get; set; }

    /// <summary>
    /// 结束时间
    /// </summary>
    public DateTime EndDate { get; set; }
}
