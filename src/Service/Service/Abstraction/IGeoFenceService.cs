using RenneVik.Earthwork.Request;
using RenneVik.Earthwork.Response;

namespace RenneVik.Earthwork.Service.Service.Abstraction;

/// <summary>
/// 电子围栏服务
/// </summary>
public interface IGeoFenceService
{
    /// <summary>由车辆位置生成作业面进出记录；找不到车辆或无需记录时可为 null</summary>
    Task<IEnumerable<TruckLogResponse>> GetTruckLogAsync(SetTruckPositionRequest request, CancellationToken cancellationToken = default);

    /// <summary>检查围栏是否与项目内其他作业面重叠，返回重叠的作业面 Id，无重叠时为 null；同时填写请求的中心点</summary>
    Task<IEnumerable<long>> CheckIntersectionAsync(SetBaseWorkAreaRequest request, long projectId, CancellationToken cancellationToken = default);

    /// <summary>刷新项目的作业面围栏缓存</summary>
    Task RefreshAsync(long projectId, CancellationToken cancellationToken = default);
}
