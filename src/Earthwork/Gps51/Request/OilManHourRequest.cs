namespace RenneVik.Earthwork.Gps51.Request;

/// <summary>
/// 查询设备在时间段内的里程与油耗报表
/// </summary>
public class OilManHourRequest
{
    /// <summary>
    /// 设备号
    /// </summary>
    public List<string> DeviceIds { get; set; }

    /// <summary>
    /// 开始时间
    /// </summary>
    public DateTime BeginDate { get; set; }

    /// <summary>
    /// 结束时间
    /// </summary>
    public DateTime EndDate { get; set; }
}
