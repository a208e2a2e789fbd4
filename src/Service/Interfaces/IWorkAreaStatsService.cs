using RenneVik.Earthwork.Request;
using RenneVik.Request;

namespace RenneVik.Earthwork.Service;

/// <summary>
/// 区域统计服务
/// </summary>
public interface IWorkAreaStatsService
{
    /// <summary>设置区域统计</summary>
    Task<bool> SetAsync(SetWorkAreaStatsRequest request, CancellationToken cancellationToken = default);

    /// <summary>同步区域统计</summary>
    Task<bool> SyncAsync(SyncRequest<SetWorkAreaStatsRequest> request, CancellationToken cancellationToken = default);

    /// <summary>删除区域统计</summary>
    Task<bool> DeleteAsync(KeyWorkAreaStatsRequest request, CancellationToken cancellationToken = default);

    /// <summary>刷新指定日期的区域统计数据</summary>
    Task<bool> RefreshAsync(DateTime date, CancellationToken cancellationToken = default);
}

/// <summary>
/// 区域统计订阅服务
/// </summary>
public interface IWorkAreaStatsSubscriberService
{
}
