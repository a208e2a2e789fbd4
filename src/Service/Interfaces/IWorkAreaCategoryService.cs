using RenneVik.Earthwork.Request;
using RenneVik.Request;

namespace RenneVik.Earthwork.Service;

/// <summary>
/// 作业面关联业务类型服务
/// </summary>
public interface IWorkAreaCategoryService
{
    /// <summary>设置作业面关联业务类型</summary>
    Task<bool> SetAsync(SetWorkAreaCategoryRequest request, CancellationToken cancellationToken = default);

    /// <summary>同步作业面关联业务类型</summary>
    Task<bool> SyncAsync(SyncRequest<SetWorkAreaCategoryRequest> request, CancellationToken cancellationToken = default);

    /// <summary>删除作业面关联业务类型</summary>
    Task<bool> DeleteAsync(KeyWorkAreaCategoryRequest request, CancellationToken cancellationToken = default);
}

/// <summary>
/// 作业面关联业务类型订阅服务
/// </summary>
public interface IWorkAreaCategorySubscriberService
{
}
