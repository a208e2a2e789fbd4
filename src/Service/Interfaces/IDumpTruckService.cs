using RenneVik.Earthwork.Gps51.Request;
using RenneVik.Earthwork.Request;
using RenneVik.Earthwork.Response;
using RenneVik.Request;

namespace RenneVik.Earthwork.Service;

/// <summary>
/// 土方车服务
/// </summary>
public interface IDumpTruckService
{
    /// <summary>设置土方车</summary>
    Task<bool> SetAsync(SetDumpTruckRequest request, CancellationToken cancellationToken = default);

    /// <summary>同步土方车</summary>
    Task<bool> SyncAsync(SyncRequest<SetDumpTruckRequest> request, CancellationToken cancellationToken = default);

    /// <summary>删除土方车</summary>
    Task<bool> DeleteAsync(KeyDumpTruckRequest request, CancellationToken cancellationToken = default);

    /// <summary>接收 GPS 平台转发的位置信息</summary>
    Task<bool> Receive51GpsForwardAsync(ForwardMessageRequest request, CancellationToken cancellationToken = default);

    /// <summary>获取车辆的实时位置</summary>
    Task GetLastPositionAsync(CancellationToken cancellationToken = default);

    /// <summary>获取待解析里程的设备</summary>
    Task<IEnumerable<AnalyzeMileageDetailResponse>> QueryMileageDetailAsync(CancellationToken cancellationToken = default);

    /// <summary>解析设备的里程信息</summary>
    Task AnalyzeMileageDetailAsync(AnalyzeMileageDetailResponse request, CancellationToken cancellationToken = default);
}

/// <summary>
/// 土方车订阅服务
/// </summary>
public interface IDumpTruckSubscriberService
{
}
