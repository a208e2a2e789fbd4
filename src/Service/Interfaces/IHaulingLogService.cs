using RenneVik.Earthwork.Request;
using RenneVik.Earthwork.Response;
using RenneVik.Request;

namespace RenneVik.Earthwork.Service;

/// <summary>
/// 土方运输日志服务
/// </summary>
public interface IHaulingLogService
{
    /// <summary>设置土方运输日志</summary>
    Task<bool> SetAsync(SetHaulingLogRequest request, CancellationToken cancellationToken = default);

    /// <summary>同步土方运输日志</summary>
    Task<bool> SyncAsync(SyncRequest<SetHaulingLogRequest> request, CancellationToken cancellationToken = default);

    /// <summary>删除土方运输日志</summary>
    Task<bool> DeleteAsync(KeyHaulingLogRequest request, CancellationToken cancellationToken = default);

    /// <summary>解析设备的运输轨迹，返回已解析的运输记录</summary>
    Task<IEnumerable<AnalyzeHaulingLogResponse>> AnalyzeHaulingAsync(string deviceId, CancellationToken cancellationToken = default);

    /// <summary>解析运输记录的运距/油耗</summary>
    Task AnalyzeOilManHourByTimeAsync(AnalyzeHaulingLogResponse request, CancellationToken cancellationToken = default);
}

/// <summary>
/// 土方运输日志订阅服务
/// </summary>
public interface IHaulingLogSubscriberService
{
}
