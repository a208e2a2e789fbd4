using RenneVik.Earthwork.Request;
using RenneVik.Request;

namespace RenneVik.Earthwork.Service;

/// <summary>
/// 作业面管理服务
/// </summary>
public interface IWorkAreaService
{
    /// <summary>设置作业面</summary>
    Task<bool> SetAsync(SetWorkAreaRequest request, CancellationToken cancellationToken = default);

    /// <summary>同步作业面</summary>
    Task<bool> SyncAsync(SyncRequest<SetWorkAreaRequest> request, CancellationToken cancellationToken = default);

    /// <summary>删除作业面</summary>
    Task<bool> DeleteAsync(KeyWorkAreaRequest request, CancellationToken cancellationToken = default);

    /// <summary>同步作业面围栏到 GPS 平台</summary>
    Task<bool> SyncGeoFenceAsync(long id, CancellationToken cancellationToken = default);

    /// <summary>更新作业面的外部关联 Id</summary>
    Task<bool> UpdateOutIdAsync(KeyValue<long, int> item, CancellationToken cancellationToken = default);
}

/// <summary>
/// 作业面管理订阅服务
/// </summary>
public interface IWorkAreaSubscriberService
{
}
