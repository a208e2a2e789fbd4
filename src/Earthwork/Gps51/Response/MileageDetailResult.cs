namespace RenneVik.Earthwork.Gps51.Response;

/// <summary>
/// 设备的每日里程明细
/// </summary>
public class MileageDetailResult
{
    /// <summary>
    /// 每天一条
    /// </summary>
    public List<MileageDetailItem> Records { get; set; }
}

/// <summary>
/// 一天的里程
/// </summary>
public class MileageDetailItem
{
    /// <summary>
    /// 里程（米）
    /// </summary>
    public double TotalDistance { get; set; }

    /// <summary>
    /// 点火时长（毫秒）
    /// </summary>
    public long TotalAcc { get; set; }
}
