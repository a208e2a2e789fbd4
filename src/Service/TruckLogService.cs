/*
 * Turns vehicle positions into truck work logs and derives hauling trips from them, alongside CRUD
 * and sync endpoints for those logs. WriteAsync gets candidate logs from the geofence service and
 * inserts new ones or partially updates stored ones. After each write, WriteHaulingLogAsync pairs
 * that truck's two latest valid logs into a hauling record, publishes an analysis message and
 * refreshes work-area statistics. SetAsync and SyncAsync share AddAsync and UpdateAsync, and both
 * choose between them by checking that the row exists rather than trusting a positive Id.
 */
using System.ComponentModel.DataAnnotations;

namespace RenneVik.Earthwork.Service;

/// <summary>
/// 土方车工作日志服务
/// </summary>
[Description("土方车工作日志服务类"), DisplayName("土方车工作日志服务类")]
[ApiDescriptionSettings("Earthwork", Module = "earthwork")]
public class TruckLogService : BaseService, IDynamicApiController, ITruckLogService, ITransient, IPrivateDependency
{

    #region 依赖注入

    /// <summary>
    /// Resolves the geofence service, the other repositories, the CAP publisher and the stats
    /// service on demand inside methods, instead of injecting them in the constructor.
    /// </summary>
    private readonly IServiceProvider _provider;
    private readonly ISqlSugarRepository<TruckLog> _repository;

    public TruckLogService(IServiceProvider provider,
        ISqlSugarRepository<TruckLog> repository) : base(provider)
    {
        _provider = provider;
        _repository = repository;

    }
    #endregion

    #region 写入
    /// <summary>
    /// 根据车辆位置写入土方车工作日志
    /// </summary>
    /// <param name="request">车辆位置请求参数</param>
    /// <param name="cancellationToken">取消令牌</param>
    /// <returns>true成功 false失败</returns>
    public async Task<bool> WriteAsync(SetTruckPositionRequest request, CancellationToken cancellationToken = default)
    {
        // Resolved per call from the provider, so the geofence service is not a constructor
        // dependency of this class.
        var geoFenceService = _provider.GetRequiredService<IGeoFenceService>();
        bool rs = false;
        var truckLogs = await geoFenceService.GetTruckLogAsync(request, cancellationToken);
        // An empty result means there is nothing to write, and it is reported as success.
        if (truckLogs.IsEmpty())
            return true;

        TruckLog log = null;
        // Descending Id puts stored logs (positive Id) before new ones (Id 0 or below). For
        // example, Ids 12 and 0 update log 12 first and then insert the new log.
        foreach (var item in truckLogs.OrderByDescending(it => it.Id))
        {
            // A non-positive Id marks a log that is not yet in the database.
            if (item.Id <= 0)
            {
                log = item.Adapt<TruckLog>();
                // A failed insert stops the loop and returns false, so later items are not
                // written.
                rs = await _repository.InsertAsync(log, cancellationToken);
                if (!rs)
                    break;
                // The hauling result overwrites rs and does not break the loop. The method's
                // return value therefore reflects only the last processed item's hauling write.
                rs = await WriteHaulingLogAsync(log, cancellationToken);
            }
            else
            {
                log = item.Adapt<TruckLog>();
                // Updates only row item.Id. UpdateType 1 writes InTime only, and UpdateType 2
                // writes OutTime and IsValid; the other fields of the adapted log are ignored.
                rs = await _repository.AsUpdateable()
                    .SetColumnsIF(item.UpdateType == 1, it => it.InTime == log.InTime)
                    .SetColumnsIF(item.UpdateType == 2, it => it.OutTime == log.OutTime)
                    .SetColumnsIF(item.UpdateType == 2, it => it.IsValid == log.IsValid)
                    .Where(it => it.Id == item.Id)
                    .ExecuteCommandHasChangeAsync(cancellationToken);
                if (!rs)
                    break;
                rs = await WriteHaulingLogAsync(log, cancellationToken);
            }
        }

        return rs;
    }
    #endregion

    #region 方法
    #region 分页/列表查询
    /// <summary>
    /// 分页查询土方车工作日志
    /// </summary>
    /// <param name="request">查询条件</param>
    /// <param name="cancellationToken">取消令牌</param>
    /// <returns>分页结果对象</returns>
    [DisplayName("获取土方车工作日志分页列表")]
    [HttpPost, ApiDescriptionSettings(Name = "page")]
    public virtual async Task<IPagedList<TruckLogItemResponse>> PageAsync(PageTruckLogRequest request, CancellationToken cancellationToken = default)
    {
        // OrderBuilder applies the sort requested in the request, then the rows are paged and
        // projected into response items.
        return await _repository
            .AsQueryable()
            .OrderBuilder(request)
            .ToPagedListAsync<TruckLog, TruckLogItemResponse>(request, cancellationToken);
    }

    /// <summary>
    /// 获取土方车工作日志列表
    /// </summary>
    /// <param name="request">条件对象</param>
    /// <param name="cancellationToken">取消令牌</param>
    /// <returns>返回列表集合</returns>
    [DisplayName("获取土方车工作日志列表")]
    [HttpPost, ApiDescriptionSettings(Name = "list")]
    public virtual async Task<IEnumerable<TruckLogItemResponse>> GetListAsync(ListTruckLogRequest request, CancellationToken cancellationToken = default)
    {
        // Returns rows newest-modified first, projected straight into response items.
        return await _repository
            .AsQueryable()
            .OrderByDescending(x => x.ModifyTime)
            .Select<TruckLogItemResponse>()
            .ToListAsync(cancellationToken);
    }
    #endregion

    #region 查询
    /// <summary>
    /// 获取土方车工作日志
    /// </summary>
    /// <param name="request">土方车工作日志请求参数</param>
    /// <param name="cancellationToken">取消令牌</param>
    /// <returns></returns>
    [DisplayName("获取单条土方车工作日志对象实例")]
    [HttpGet, ApiDescriptionSettings(Name = "Get")]
    public virtual Task<TruckLogResponse> GetAsync([FromQuery] KeyTruckLogRequest request, CancellationToken cancellationToken = default)
    {
        // A missing request raises D2000 rather than querying with no key.
        if (request is null)
            throw Oops.Oh(ErrorCode.D2000);

        return _repository.AsQueryable()
            .Where(x => x.Id == request.Id)
            .Select<TruckLogResponse>()
            .FirstAsync(cancellationToken);
    }
    #endregion
    #region 新增/编辑及同步

    /// <summary>
    /// 新增/编辑土方车工作日志
    /// </summary>
    /// <param name="request">请求参数</param>
    /// <param name="cancellationToken">取消令牌</param>
    /// <returns>true成功 false失败</returns>
    [DisplayName("设置土方车工作日志")]
    [HttpPost, ApiDescriptionSettings(Name = "Set")]
    public virtual async Task<bool> SetAsync(SetTruckLogRequest request, CancellationToken cancellationToken = default)
    {
        if (request is null)
            throw Oops.Oh(ErrorCode.D2000);
        bool rs = false;
        // A positive Id only suggests an edit. The existence check below decides, so a positive Id
        // with no stored row falls through to an insert.
        bool isEdit = request.Id > 0;
        if (isEdit)
        {
            isEdit = await _repository.IsAnyAsync(x => x.Id == request.Id, cancellationToken);
        }
        if (isEdit)
            rs = await UpdateAsync(request, cancellationToken);
        else
            rs = (await AddAsync(request, cancellationToken)).result;

        return rs;

    }

    /// <summary>
    /// 同步土方车工作日志
    /// </summary>
    /// <param name="request">同步土方车工作日志请求参数</param>
    /// <param name="cancellationToken">取消令牌</param>
    /// <returns></returns>
    [DisplayName("同步土方车工作日志")]
    [NonAction]
    public virtual async Task<bool> SyncAsync(SyncRequest<SetTruckLogRequest> request, CancellationToken cancellationToken = default)
    {
        // The result starts as failure, so a request matching neither branch ends as a failure.
        // Examples are a delete with BusinessId 0, or a non-delete with no Data; either way the
        // method returns false.
        var syncResult = SyncResult.Fail(request.TableName, request.Id, request.BusinessId);
        //删除
        if (request.IsDeleted && request.BusinessId > 0)
        {
            // The delete targets the local row BusinessId, not request.Id, which is only echoed
            // back in the result.
            syncResult = (await _repository.DeleteAsync(x => x.Id == request.BusinessId, cancellationToken)) ? SyncResult.Success(request.TableName, request.Id, request.BusinessId) : SyncResult.Fail(request.TableName, request.Id, request.BusinessId);
        }
        //新增/更新
        else if (!request.IsDeleted && request.Data.HasVal())
        {
            if (request.BusinessId > 0)
            {
                // A positive BusinessId overrides any Id carried in Data.
                request.Data.Id = request.BusinessId;
            }

            var isEdit = request.Data.Id > 0;
            if (isEdit)
            {
                isEdit = await _repository.IsAnyAsync(x => x.Id == request.Data.Id, cancellationToken);
            }
            if (isEdit)
            {
                // Copies the confirmed local Id into BusinessId so the success result reports
                // which row was updated.
                request.BusinessId = request.Data.Id;
                syncResult = (await UpdateAsync(request.Data, cancellationToken)) ? SyncResult.Success(request.TableName, request.Id, request.BusinessId) : SyncResult.Fail(request.TableName, request.Id, request.BusinessId);
            }
            else
            {
                // On a successful insert, BusinessId takes the newly generated Id. On failure it
                // keeps its old value.
                var (res, bid) = await AddAsync(request.Data, cancellationToken);
                if (res)
                {
                    request.BusinessId = bid;
                }
                syncResult = res ? SyncResult.Success(request.TableName, request.Id, request.BusinessId) : SyncResult.Fail(request.TableName, request.Id, request.BusinessId);
            }
        }


        if (syncResult != null)
        {
            // Returns true only when the sync succeeded and a result event id is present. A
            // success with a blank ResultEventId still returns false and publishes nothing.
            if (syncResult.SyncStatus == SyncStatus.Success && !string.IsNullOrWhiteSpace(request.ResultEventId))
            {
                // Publishes the result to the event named by ResultEventId.
                await request.ResultEventId.PublishSyncResultAsync(syncResult, cancellationToken);
                return true;
            }
        }

        return false;

    }
    #endregion
    #region 删除

    /// <summary>
    /// 删除土方车工作日志
    /// </summary>
    /// <param name="request">土方车工作日志请求参数</param>
    /// <param name="cancellationToken">取消令牌</param>
    /// <returns></returns>

    [DisplayName("删除土方车工作日志")]
    [HttpDelete, ApiDescriptionSettings(Name = "Delete")]
    public virtual async Task<bool> DeleteAsync([FromQuery] KeyTruckLogRequest request, CancellationToken cancellationToken = default)
    {
        if (request is null)
            throw Oops.Oh(ErrorCode.D2000);

        // A missing row raises D1002 instead of returning false.
        if (!await _repository.IsAnyAsync(x => x.Id == request.Id, cancellationToken))
            throw Oops.Oh(ErrorCode.D1002);
        return await _repository.DeleteAsync(x => x.Id == request.Id, cancellationToken); //真删除
    }
    #endregion

    #endregion



    #region private
    /// <summary>
    /// 根据最近两条土方车工作日志写入运输记录
    /// </summary>
    /// <param name="log">土方车工作日志</param>
    /// <param name="cancellationToken">取消令牌</param>
    /// <returns></returns>
    private async Task<bool> WriteHaulingLogAsync(TruckLog log, CancellationToken cancellationToken = default)
    {
        // Starts as true, so fewer than two valid logs or a missing truck counts as success with
        // nothing written.
        bool rs = true;
        // Takes the two most recent valid logs by InTime for the same owner, project and truck.
        // Categories are loaded because the trip classification below reads them.
        var logs = (await _repository.AsQueryable()
            .Includes(it => it.Categories)
            .Where(it => it.OwnerId == log.OwnerId
                && it.ProjectId == log.ProjectId
                && it.TruckId == log.TruckId
                && it.IsValid == true)
            .OrderByDescending(it => it.InTime)
            .Take(2)
            .ToListAsync(cancellationToken));
        if (logs != null && logs.Count() > 1)
        {
            // Re-sorts ascending so first is the earlier (up) log and second the later (down) log.
            // For InTimes 08:40 and 08:00, first becomes the 08:00 log.
            logs = [.. logs.OrderBy(o => o.InTime)];
            // These repositories are resolved only once a pair of logs exists.
            var _haulingLogRepository = _provider.GetRequiredService<ISqlSugarRepository<HaulingLog>>();
            var _dumpTruckRepository = _provider.GetRequiredService<ISqlSugarRepository<DumpTruck>>();
            var _workAreaCategoryRepository = _provider.GetRequiredService<ISqlSugarRepository<DataEntity.WorkAreaCategory>>();
            var dumpTruck = await _dumpTruckRepository.GetByIdAsync(log.TruckId, cancellationToken);
            var first = logs.ElementAt(0);
            var second = logs.ElementAt(1);
            // If the truck record is not found, rs stays true and no hauling record is touched.
            if (dumpTruck.HasVal() && first.HasVal() && second.HasVal())
            {
                rs = false;
                // An existing trip is matched by truck and the exact up/down log pair. Re-running
                // after a log update refreshes that trip instead of adding a duplicate.
                var haulingLog = await _haulingLogRepository
                    .GetFirstAsync(it => it.TruckId == log.TruckId
                        && (it.UpTruckLogId == first.Id && it.DownTruckLogId == second.Id), cancellationToken);
                // Seconds from the up log's InTime to the down log's OutTime, or to its InTime
                // when OutTime has no value. Example: in at 08:00:00 and out at 08:45:30 gives
                // 2730; with no OutTime and InTime 08:40:00 it gives 2400.
                var duration = (second.OutTime.HasVal() ? second.OutTime : second.InTime).Subtract(first.InTime).TotalSeconds.ToLong();

                if (haulingLog.HasVal())
                {
                    haulingLog.UpInTime = first.InTime;
                    haulingLog.UpOutTime = first.OutTime;
                    haulingLog.DownInTime = second.InTime;
                    haulingLog.DownOutTime = second.OutTime;
                    haulingLog.Duration = duration;
                    // Volume always comes from the truck's current CargoCapacity, so it is
                    // refreshed on every update.
                    haulingLog.Volume = dumpTruck.CargoCapacity;
                    // Only the time, duration and volume columns change. Category, confirmation
                    // flag and area ids keep the values set at insert.
                    rs = await _haulingLogRepository.AsUpdateable()
                        .SetColumns(it => it.UpInTime == haulingLog.UpInTime)
                        .SetColumns(it => it.UpOutTime == haulingLog.UpOutTime)
                        .SetColumns(it => it.DownInTime == haulingLog.DownInTime)
                        .SetColumns(it => it.DownOutTime == haulingLog.DownOutTime)
                        .SetColumns(it => it.Duration == duration)
                        .SetColumns(it => it.Volume == haulingLog.Volume)
                        .Where(it => it.Id == haulingLog.Id)
                        .ExecuteCommandHasChangeAsync(cancellationToken);
                }
                else
                {
                    TransportCategory category = TransportCategory.UnKnown;
                    // Trips are confirmed by default and become unconfirmed only in the case
                    // described below.
                    var isConfirm = true;
                    // FirstHaul is checked before BackHaul, so an unloading area tagged both
                    // FirstHaul and BackHaul yields FirstHaul. Any other pairing stays UnKnown.
                    if (first.Categories.Exists(it => it.Category == RenneVik.Enums.WorkAreaCategory.Bulk) && second.Categories.Exists(it => it.Category == RenneVik.Enums.WorkAreaCategory.FirstHaul))
                        category = TransportCategory.FirstHaul;
                    else if (first.Categories.Exists(it => it.Category == RenneVik.Enums.WorkAreaCategory.Bulk) && second.Categories.Exists(it => it.Category == RenneVik.Enums.WorkAreaCategory.BackHaul))
                    {
                        category = TransportCategory.BackHaul;
                    }
                    // A trip whose both ends are areas tagged as both Bulk and FirstHaul is
                    // stored unconfirmed, whatever category was picked above.
                    if (first.Categories.Exists(it => it.Category == RenneVik.Enums.WorkAreaCategory.Bulk)
                        && first.Categories.Exists(it => it.Category == RenneVik.Enums.WorkAreaCategory.FirstHaul)
                        && second.Categories.Exists(it => it.Category == RenneVik.Enums.WorkAreaCategory.Bulk)
                        && second.Categories.Exists(it => it.Category == RenneVik.Enums.WorkAreaCategory.FirstHaul))
                        isConfirm = false;
                    // The new trip links both logs and their areas, is marked valid, and takes
                    // owner and project from the log that triggered the write.
                    haulingLog = new HaulingLog()
                    {
                        TruckId = log.TruckId,
                        UpTruckLogId = first.Id,
                        UpAreaId = first.AreaId,
                        UpInTime = first.InTime,
                        UpOutTime = first.OutTime,
                        DownTruckLogId = second.Id,
                        DownAreaId = second.AreaId,
                        DownInTime = second.InTime,
                        DownOutTime = second.OutTime,
                        Duration = duration,
                        Volume = dumpTruck.CargoCapacity,
                        IsComfirm = isConfirm,
                        Category = category,
                        IsValid = true,
                        OwnerId = log.OwnerId,
                        ProjectId = log.ProjectId
                    };
                    rs = await _haulingLogRepository.InsertAsync(haulingLog, cancellationToken);
                }
                if (rs)
                {
                    // The analysis message is sent only when the up time precedes the down exit
                    // time. It carries the trip Id, the truck's GPS number and that time window.
                    if (haulingLog.UpInTime < haulingLog.DownOutTime)
                    {
                        await _provider.GetRequiredService<RenneVik.CAP.ICapPublisher>()
                        .PublishAsync("RenneVik.Earthwork.HaulingLog:AnalyzeOilManHourByTime",
                            new AnalyzeHaulingLogResponse() { Id = haulingLog.Id, GpsNo = dumpTruck.GpsNo, UpInTime = haulingLog.UpInTime, DownOutTime = haulingLog.DownOutTime },
                            cancellationToken: cancellationToken);

                    }
                    var _workAreaStatsService = _provider.GetRequiredService<IWorkAreaStatsService>();
                    // Statistics are refreshed for the calendar date of the trip's CreateTime, not
                    // for the date of its up or down times.
                    await _workAreaStatsService.RefreshAsync(haulingLog.CreateTime.Date, cancellationToken);
                }
            }
        }

        return rs;
    }

    /// <summary>
    /// 新增土方车工作日志
    /// </summary>
    /// <param name="request">设置土方车工作日志请求参数</param>
    /// <param name="cancellationToken">取消令牌</param>
    /// <returns></returns>
    /// <exception cref="Furion.FriendlyException.Oops"></exception>
    private async Task<(bool result, long id)> AddAsync(SetTruckLogRequest request, CancellationToken cancellationToken = default)
    {
        if (request is null)
            throw Oops.Oh(ErrorCode.D2000);

        // The request is mapped to an entity; HasVal guards against an empty mapping result.
        var data = request.Adapt<TruckLog>();

        bool rs = false;
        if (data.HasVal())
        {
            if (await _repository.InsertAsync(data, cancellationToken))
            {
                // Success requires both a true insert result and a generated Id above zero.
                rs = data.Id > 0;
            }
        }

        // On failure the returned Id is 0, never a partial value.
        return (rs, rs ? data.Id : 0);
    }
    /// <summary>
    /// 更新土方车工作日志
    /// </summary>
    /// <param name="request">设置土方车工作日志请求参数</param>
    /// <param name="cancellationToken">取消令牌</param>
    /// <returns></returns>
    private async Task<bool> UpdateAsync(SetTruckLogRequest request, CancellationToken cancellationToken = default)
    {
        if (request is null)
            throw Oops.Oh(ErrorCode.D2000);

        var data = request.Adapt<TruckLog>();
        bool rs = false;
        if (data.HasVal())
        {
            // Null properties in the request are skipped, so a partial edit keeps the stored
            // values for those columns. Success means at least one row was affected.
            rs = (await _repository.AsUpdateable(data).IgnoreColumns(ignoreAllNullColumns: true).ExecuteCommandAsync(cancellationToken)) > 0;
        }

        return rs;
    }
    #endregion
}
