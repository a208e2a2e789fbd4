using RenneVik.Earthwork.Request;
using RenneVik.Earthwork.Response;
using RenneVik.Request;

namespace RenneVik.Earthwork.Service;

/// <summary>
/// 车辆行驶轨迹服务
/// </summary>
public interface IVehicleTrackLogService
{
    /// <summary>设置车辆行驶轨迹</summary>
    Task<bool> SetAsync(SetVehicleTrackLogRequest request, CancellationToken cancellationToken = default);

    /// <summary>同步车辆行驶轨迹</summary>
    Task<bool> SyncAsync(SyncRequest<SetVehicleTrackLogRequest> request, CancellationToken cancellationToken = default);

    /// <summary>删除车辆行驶轨迹</summary>
    Task<bool> DeleteAsync(KeyVehicleTrackLogRequest request, CancellationToken cancellationToken = default);

    /// <summary>获取各设备待拉取轨迹的时间窗，无车辆时为 null</summary>
    Task<IEnumerable<AnalyzeVehicleTrackLogResponse>> GetVehicleTrackLogAsync(CancellationToken cancellationToken = default);

    /// <summary>拉取并保存设备轨迹，成功时返回设备号，否则为空字符串</summary>
    Task<string> AnalyzeVehicleTrackLogAsync(AnalyzeVehicleTrackLogResponse request, CancellationToken cancellationToken = default);
}

/// <summary>
/// 车辆行驶轨迹订阅服务
/// </summary>
public interface IVehicleTrackLogSubscriberService
{
}
