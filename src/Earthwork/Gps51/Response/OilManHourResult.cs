namespace RenneVik.Earthwork.Gps51.Response;

/// <summary>
/// 里程与油耗报表
/// </summary>
public class OilManHourResult
{
    /// <summary>
    /// 每个有数据的设备一条
    /// </summary>
    public List<OilManHourItem> Records { get; set; }
}

/// <summary>
/// 一个设备的里程与油耗
/// </summary>
public class OilManHourItem
{
    /// <summary>
    /// 汇总
    /// </summary>
    public Summary Summary { get; set; }
}
