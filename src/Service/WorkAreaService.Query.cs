/*
 * Part of the work area service with query and geofence helpers. It builds a base query over the
 * work areas that count in statistics, projected into a page response type. It also runs an
 * overlap check before saving and a geofence cache refresh after a successful change.
 * IGeoFenceService is resolved on each call, and its overlap check also fills in the request's
 * center point.
 */
using RenneVik.Earthwork.DataEntity;
using RenneVik.Earthwork.Request;
using RenneVik.Earthwork.Response;
using RenneVik.Earthwork.Service.Service.Abstraction;

namespace RenneVik.Earthwork.Service
{
    /// <summary>
    /// 作业面管理服务类：统计查询与围栏
    /// </summary>
    public partial class WorkAreaService
    {
        /// <summary>
        /// 参与统计的作业面（未删除、未禁用统计）
        /// </summary>
        private ISugarQueryable<T> QueryStatWorkAreas<T>(List<TransportCategory> categories, PageWorkAreaStatsRequest request) where T : WorkAreaStatPageResponse, new()
        {
            // Ordering by Id gives stable paging, and T needs a parameterless constructor for the
            // projection.
            return _repository.AsQueryable()
                .Where(g => g.IsDeleted == false && g.IsDisabledStatistics == false)
                .OrderBy(g => g.Id)
                .Select(g => new T { Id = g.Id, WorkAreaName = g.Name, AreaName = g.AreaName });
        }

        /// <summary>
        /// 检查项目内围栏重叠，重叠时拒绝保存（同时填写中心点）
        /// </summary>
        private async Task CheckGeoFenceAsync(SetWorkAreaRequest request, CancellationToken cancellationToken)
        {
            // With no fence points there is nothing to compare, so both the check and the
            // center-point filling are skipped.
            if (!request.FenceAreaItems.HasVal()) return;
            var overlaps = await _provider.GetRequiredService<IGeoFenceService>().CheckIntersectionAsync(request, request.ProjectId, cancellationToken);
            // A null or empty result means no overlap; otherwise the overlapping Ids are joined
            // with commas into the error message.
            if (overlaps.HasVal())
                throw Oops.Oh(L.Get("Work_Area_Intersect", "作业面围栏与其他作业面重叠：{0}"), string.Join(",", overlaps));
        }

        /// <summary>
        /// 项目作业面变更成功后刷新围栏缓存
        /// </summary>
        private async Task<bool> RefreshGeoFenceAsync(long projectId, bool result, CancellationToken cancellationToken)
        {
            // The cache is refreshed only when the change succeeded. The result is passed through
            // so callers can return it directly.
            if (result)
                await _provider.GetRequiredService<IGeoFenceService>().RefreshAsync(projectId, cancellationToken);
            return result;
        }
    }
}
