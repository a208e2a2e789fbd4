namespace RenneVik.Earthwork.Client;

/// <summary>
/// 区域统计客户端
/// </summary>
public interface IWorkAreaStatsClient
{
    /// <summary>
    /// 刷新指定日期的区域统计数据
    /// </summary>
    Task<bool> RefreshAsync(DateTime date, CancellationToken cancellationToken = default);
}
