namespace RenneVik.Earthwork.Gps51;

/// <summary>
/// 时间段内的里程与油耗汇总
/// </summary>
public class Summary
{
    /// <summary>
    /// 里程（公里）
    /// </summary>
    public double TotalDistance { get; set; }

    /// <summary>
    /// 油耗（升）
    /// </summary>
    public double TotalOil { get; set; }
}
