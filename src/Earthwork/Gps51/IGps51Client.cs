using RenneVik.Earthwork.Gps51.Request;
using RenneVik.Earthwork.Gps51.Response;

namespace RenneVik.Earthwork.Gps51;

/// <summary>
/// GPS 平台（GPS51）的客户端
/// </summary>
public interface IGps51Client
{
    /// <summary>
    /// 设备的最后位置，每个有位置的设备一条
    /// </summary>
    /// <param name="lastQueryPositionTime">只要定位时间晚于此刻（Unix 毫秒）的位置；0 为全部</param>
    /// <param name="deviceIds">设备号</param>
    /// <param name="cancellationToken"></param>
    Task<List<LastPositionResult>> GetLastPositionAsync(long lastQueryPositionTime, IEnumerable<string> deviceIds, CancellationToken cancellationToken = default);

    /// <summary>
    /// 设备在时间段内的轨迹
    /// </summary>
    Task<TrackResult> GetTracksAsync(TrackRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// 设备的每日里程与点火时长
    /// </summary>
    Task<MileageDetailResult> QueryMileageDetailAsync(MileageDetailRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// 设备在时间段内的里程与油耗
    /// </summary>
    Task<OilManHourResult> QueryReportOilManHourByTime(OilManHourRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// 新建围栏
    /// </summary>
    Task<AddGeoFenceResult> AddAsync(AddGeoFenceRequest request, CancellationToken cancellationToken = default);

    /// <summary>
    /// 修改围栏
    /// </summary>
    Task<GeoFenceResult> EditAsync(EditGeoFenceRequest request, CancellationToken cancellationToken = default);
}
