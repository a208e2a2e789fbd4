namespace RenneVik.Earthwork.Gps51.Request;

/// <summary>
/// 查询设备的每日里程明细：从开始时间所在日到结束时间所在日，每天一条
/// </summary>
public class MileageDetailRequest
{
    /// <summary>
    /// 设备号
    /// </summary>
    public string DeviceId { get; set; }

    /// <summary>
    /// 开始日期
    /// </summary>
    public DateTime BeginDate { get; set; }

    /// <summary>
    /// 结束日期
    /// </summary>
    public DateTime EndDate { get; set; }
}
