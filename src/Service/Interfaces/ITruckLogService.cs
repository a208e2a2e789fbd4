using RenneVik.Earthwork.Request;

namespace RenneVik.Earthwork.Service;

/// <summary>
/// 土方车工作日志服务
/// </summary>
public interface ITruckLogService
{
    /// <summary>根据车辆位置写入土方车工作日志</summary>
    Task<bool> WriteAsync(SetTruckPositionRequest request, CancellationToken cancellationToken = default);
}

/// <summary>
/// 土方车工作日志订阅服务
/// </summary>
public interface ITruckLogSubscriberService
{
}
