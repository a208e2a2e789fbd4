/*
 * Exposes CRUD endpoints over vehicle track log rows and drives a two-step polling pipeline that
 * pulls GPS tracks from the Gps51 client. GetVehicleTrackLogAsync builds one time window per
 * enabled dump truck, from the later of today's midnight and the cached last-synced time up to
 * now. AnalyzeVehicleTrackLogAsync then fetches each window, bulk-inserts the points and advances
 * that device's cache entry. The two methods share the cache key format
 * "Gps51:VEHICLE_TRACK_KEY:{GpsNo}", so changing it in one place breaks resumption. SetAsync and
 * SyncAsync both route to the private AddAsync or UpdateAsync depending on whether the id already
 * exists.
 */
using Furion.DynamicApiController;
using Furion.FriendlyException;
using Mapster;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using SqlSugar;
using System.ComponentModel;
using RenneVik.CAP;
using RenneVik.Caching;
using RenneVik.DataAccess.SqlSugar;
using RenneVik.Earthwork.Request;
using RenneVik.Earthwork.Response;
using RenneVik.Enums;
using RenneVik.Earthwork.Gps51;
using RenneVik.Earthwork.Gps51.Request;
using RenneVik.Request;

namespace RenneVik.Earthwork.Service;

/// <summary>
/// 车辆行驶轨迹服务类
/// </summary>
[ApiDescriptionSettings("Earthwork", Module = "earthwork")]
[Description("车辆行驶轨迹服务类")]
[DisplayName("车辆行驶轨迹服务类")]
public class VehicleTrackLogService : BaseService, IVehicleTrackLogService
{
    /// <summary>
    /// Used to resolve IGps51Client on each analyze call, not held as a field.
    /// </summary>
    private readonly IServiceProvider _provider;
    private readonly ISqlSugarRepository<DataEntity.VehicleTrackLog> _repository;
    /// <summary>
    /// Source of the device list: each enabled truck's GpsNo becomes the device id sent to Gps51
    /// and stored on track rows.
    /// </summary>
    private readonly ISqlSugarRepository<DataEntity.DumpTruck> _dumpTruckRepository;
    /// <summary>
    /// Holds, per device, the local time of the newest track point already inserted, so polling
    /// resumes from there.
    /// </summary>
    private readonly ICache _cache;
    /// <summary>
    /// 构造函数
    /// </summary>
    /// <param name="provider"></param>
    /// <param name="repository"></param>
    public VehicleTrackLogService(IServiceProvider provider, ISqlSugarRepository<DataEntity.VehicleTrackLog> repository, ISqlSugarRepository<DataEntity.DumpTruck> dumpTruckRepository, ICache cache) : base(provider)
    {
        _provider=provider;
        _repository = repository;
        _cache = cache;
        _dumpTruckRepository=dumpTruckRepository;
    }

    /// <summary>
    /// 分页查询车辆行驶轨迹
    /// </summary>
    /// <param name="request"></param>
    /// <returns></returns>
    [ApiDescriptionSettings(Name = "page"), HttpPost]
    [DisplayName("获取车辆行驶轨迹分页列表")]
    public virtual async Task<IPagedList<VehicleTrackLogItemResponse>> PageAsync(PageVehicleTrackLogRequest request, CancellationToken cancellationToken = default)
    {
        return await _repository.AsQueryable().OrderBuilder(request).ToPagedListAsync<DataEntity.VehicleTrackLog, VehicleTrackLogItemResponse>(request, cancellationToken);
    }

    /// <summary>
    /// 获取车辆行驶轨迹列表
    /// </summary>
    /// <param name="request"></param>
    /// <returns></returns>
    [ApiDescriptionSettings(Name = "list"), HttpPost]
    [DisplayName("获取车辆行驶轨迹列表")]
    public virtual async Task<IEnumerable<VehicleTrackLogItemResponse>> GetListAsync(ListVehicleTrackLogRequest request, CancellationToken cancellationToken = default)
    {
        return await _repository.AsQueryable().Select<VehicleTrackLogItemResponse>().ToListAsync(cancellationToken);
    }

    /// <summary>
    /// 获取单条车辆行驶轨迹对象实例
    /// </summary>
    /// <param name="request"></param>
    /// <returns></returns>
    [ApiDescriptionSettings(Name = "Get"), HttpGet]
    [DisplayName("获取单条车辆行驶轨迹对象实例")]
    public virtual Task<VehicleTrackLogResponse> GetAsync([FromQuery] KeyVehicleTrackLogRequest request, CancellationToken cancellationToken = default)
    {
        if (request == null)
        {
            throw Oops.Oh(ErrorCode.B0001);
        }

        return _repository.AsQueryable()
                          .Where(x => x.Id == request.Id)
                          .Select<VehicleTrackLogResponse>()
                          .FirstAsync(cancellationToken);
    }

    /// <summary>
    /// 设置车辆行驶轨迹
    /// </summary>
    /// <param name="request"></param>
    /// <returns></returns>
    [ApiDescriptionSettings(Name = "Set"), HttpPost]
    [DisplayName("设置车辆行驶轨迹")]
    public virtual async Task<bool> SetAsync(SetVehicleTrackLogRequest request, CancellationToken cancellationToken = default)
    {
        // A null request is rejected before any database work.
        if (request == null)
        {
            throw Oops.Oh(ErrorCode.B0001);
        }
        var result = false;
        // Ids of zero or less always insert, while a positive id inserts only when no row with it
        // exists.
        bool isUpdate = request.Id > 0;
        if (isUpdate)
        {
            isUpdate = await _repository.IsAnyAsync(x => x.Id == request.Id, cancellationToken);
        }
        if (isUpdate)
        {
            // The (isSuccess, businessId) tuple from AddAsync is reduced to its flag, because this
            // endpoint returns only a bool.
            result = await this.UpdateAsync(request, cancellationToken);
        }
        else
        {
            (result, _) = await this.AddAsync(request, cancellationToken);
        }
        return result;
    }

    /// <summary>
    /// 同步车辆行驶轨迹
    /// </summary>
    /// <param name="request"></param>
    /// <returns></returns>
    [NonAction]
    [DisplayName("同步车辆行驶轨迹")]
    public virtual async Task<bool> SyncAsync(SyncRequest<SetVehicleTrackLogRequest> request, CancellationToken cancellationToken = default)
    {
        // Starts as Fail, so any case not matched below, such as a delete with BusinessId 0 or a
        // non-delete with no Data, ends in Fail.
        var syncRes = SyncResult.Fail(request.TableName, request.Id, request.BusinessId);
        if (request.IsDeleted && request.BusinessId > 0)
        {
            syncRes = await _repository.DeleteAsync(x => x.Id == request.BusinessId, cancellationToken) ? SyncResult.Success(request.TableName, request.Id, request.BusinessId) : SyncResult.Fail(request.TableName, request.Id, request.BusinessId);
        }
        else if (!request.IsDeleted && request.Data.HasVal())
        {
            if (request.BusinessId > 0)
            {
                // A positive BusinessId overrides Data.Id, so the sync targets the row recorded by
                // an earlier sync.
                request.Data.Id = request.BusinessId;
            }
            bool isUpdate = request.Data.Id > 0;
            if (isUpdate)
            {
                isUpdate = await _repository.IsAnyAsync(x => x.Id == request.Data.Id, cancellationToken);
            }
            if (isUpdate)
            {
                // BusinessId is copied back so the published result names the updated row.
                request.BusinessId = request.Data.Id;
                syncRes = await this.UpdateAsync(request.Data, cancellationToken) ? SyncResult.Success(request.TableName, request.Id, request.BusinessId) : SyncResult.Fail(request.TableName, request.Id, request.BusinessId);
            }
            else
            {
                (var isSuccess, var businessId) = await this.AddAsync(request.Data, cancellationToken);
                if (isSuccess)
                {
                    // On insert, BusinessId takes the id assigned to the new row, and it stays
                    // unchanged on failure.
                    request.BusinessId = businessId;
                }
                syncRes = isSuccess ? SyncResult.Success(request.TableName, request.Id, request.BusinessId) : SyncResult.Fail(request.TableName, request.Id, request.BusinessId);
            }
        }
        // The result is published only on success with a non-blank ResultEventId, and only that
        // case returns true, so a successful sync without an event id still returns false.
        if (syncRes != null && syncRes.SyncStatus == SyncStatus.Success && !string.IsNullOrWhiteSpace(request.ResultEventId)) 
        {
            await MessageCenter.PublishSyncResultAsync(request.ResultEventId, syncRes, cancellationToken);
            return true;
        }
        return false;
    }

    /// <summary>
    /// 删除车辆行驶轨迹
    /// </summary>
    /// <param name="request"></param>
    /// <returns></returns>
    [ApiDescriptionSettings(Name = "Delete"), HttpDelete]
    [DisplayName("删除车辆行驶轨迹")]
    public virtual async Task<bool> DeleteAsync([FromQuery] KeyVehicleTrackLogRequest request, CancellationToken cancellationToken = default)
    {
        if (request == null)
        {
            throw Oops.Oh(ErrorCode.B0001);
        }

        // Deleting an id that does not exist throws D3000 instead of returning false.
        if (!await _repository.IsAnyAsync(x => x.Id == request.Id, cancellationToken))
        {
            throw Oops.Oh(ErrorCode.D3000);
        }

        return await _repository.DeleteAsync(x => x.Id == request.Id, cancellationToken);
    }

    /// <summary>
    /// 获取车辆行驶轨迹
    /// </summary>
    /// <returns></returns>
    [NonAction, DisplayName("获取设备的实时数据")]
    public async Task<IEnumerable<AnalyzeVehicleTrackLogResponse>?> GetVehicleTrackLogAsync(CancellationToken cancellationToken = default)
    {
        // Projects enabled trucks to Value = Id and Text = GpsNo, and Text feeds both the cache
        // key and the Gps51 device id.
        var devices = await _dumpTruckRepository.AsQueryable().Where(g => g.IsDisabled == false).Select(s => new ValueText<long>() { Value = s.Id, Text = s.GpsNo }).ToListAsync(cancellationToken).ConfigureAwait(false);
        if (devices.HasVal())
        {
            List<AnalyzeVehicleTrackLogResponse> res = new List<AnalyzeVehicleTrackLogResponse>();
            DateTime dtNow = DateTime.Now;
            // Formatting to a midnight string and parsing it back gives today's 00:00 in local
            // time.
            DateTime beginTime = DateTime.Parse(dtNow.ToString("yyyy-MM-dd 00:00:00"));
            DateTime endTime = DateTime.Now;
            foreach(var device in devices)
            {
                var key = $"Gps51:VEHICLE_TRACK_KEY:{device.Text}";
                var tb = beginTime;
                if (await _cache.ExistAsync(key))
                {
                    var lastTime = await _cache.RetrieveAsync<DateTime>(key, cancellationToken);
                    // A cached time earlier than midnight is ignored, so a device last synced
                    // yesterday restarts from today's 00:00, while one cached at 10:15 today gets
                    // the window 10:15 to now.
                    if (lastTime > tb)
                    {
                        tb = lastTime;
                    }
                }
                // Every device in the list gets a window, even when tb equals endTime, and
                // AnalyzeVehicleTrackLogAsync skips such empty windows.
                res.Add(new AnalyzeVehicleTrackLogResponse() { Id = device.Value, DeviceId = device.Text, BeginDate = tb, EndDate=endTime });
            }
            return res;
        }
        // Null means no enabled trucks, as distinct from an empty list.
        return null;
    }

    /// <summary>
    /// 解析计算设备实时轨迹数据
    /// </summary>
    /// <param name="request"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    [NonAction, DisplayName("解析设备的实时数据")]
    public async Task<string?> AnalyzeVehicleTrackLogAsync(AnalyzeVehicleTrackLogResponse request, CancellationToken cancellationToken = default)
    {
        // An empty or reversed window returns an empty string without calling Gps51.
        if (request.BeginDate >= request.EndDate)
        {
            return string.Empty;
        }
        var gps51Client = _provider.GetRequiredService<IGps51Client>();
        var lastTrackData = await gps51Client.GetTracksAsync(new TrackRequest()
        {
            DeviceId = request.DeviceId,
            BeginDate = request.BeginDate,
            EndDate = request.EndDate
        }, cancellationToken);
        // A missing response or an empty record list also returns an empty string and leaves the
        // cache untouched, so the same window is retried on the next poll.
        if (!lastTrackData.HasVal() || !lastTrackData.Record.HasVal())
        {
            return string.Empty;
        }
        // UpdateTime is treated as Unix milliseconds, and its maximum becomes the next window
        // start.
        var endTime = lastTrackData.Record!.Max(m => m.UpdateTime);
        // All points are inserted in one batch, and only the fields listed here are copied from
        // each record.
        var res = await _repository.InsertRangeAsync(lastTrackData.Record!.Select(s => new DataEntity.VehicleTrackLog()
        {
            DeviceId = request.DeviceId,
            UpdateTime = s.UpdateTime,
            Callat = s.Callat,
            Callon = s.Callon,
            Speed = s.Speed,
            Ad0 = s.Ad0,
            Ad1 = s.Ad1
        }).ToList(), cancellationToken).ConfigureAwait(false);
        // The cache advances only after a successful insert, so a failed insert is fetched again
        // next time.
        if (res)
        {
            var key = $"Gps51:VEHICLE_TRACK_KEY:{request.DeviceId}";
            // For example, a max UpdateTime of 1700000000000 ms is stored as that instant in
            // server local time, matching DateTime.Now used when windows are built.
            await _cache.StoreAsync(key, DateTimeOffset.FromUnixTimeMilliseconds(endTime).LocalDateTime, cancellationToken);
        }
        // Returns the device id on success, letting callers tell which devices produced rows.
        return res ? request.DeviceId : string.Empty;
    }

    /// <summary>
    /// 新增车辆行驶轨迹
    /// </summary>
    /// <param name="request"></param>
    /// <returns></returns>
    private async Task<(bool isSuccess,long businessId)> AddAsync(SetVehicleTrackLogRequest request, CancellationToken cancellationToken = default)
    {
        if (request == null)
        {
            throw Oops.Oh(ErrorCode.B0001);
        }

        // Mapster maps the request onto a new entity, and the HasVal check guards against a null
        // mapping.
        DataEntity.VehicleTrackLog entity = request.Adapt<DataEntity.VehicleTrackLog>();
        var result = false;
        if (entity.HasVal())
        {
            if (await _repository.InsertAsync(entity, cancellationToken))
            {
                // Success also requires a positive Id after the insert, so the key must be filled
                // in on the entity by InsertAsync.
                result = entity.Id > 0;
            }
        }

        // The id is reported as 0 whenever the insert is not counted as successful.
        return (result, result ? entity.Id : 0);
    }

    /// <summary>
    /// 更新车辆行驶轨迹
    /// </summary>
    /// <param name="request"></param>
    /// <returns></returns>
    private async Task<bool> UpdateAsync(SetVehicleTrackLogRequest request, CancellationToken cancellationToken = default)
    {
        if (request == null)
        {
            throw Oops.Oh(ErrorCode.B0001);
        }

        DataEntity.VehicleTrackLog entity = request.Adapt<DataEntity.VehicleTrackLog>();
        var result = false;
        if (entity.HasVal())
        {
            // IgnoreColumns(true) makes SqlSugar skip null-valued properties, so fields left null
            // in the request keep their stored values, and success means at least one row was
            // affected.
            result = await _repository.AsUpdateable(entity).IgnoreColumns(true).ExecuteCommandAsync(cancellationToken) > 0;
        }

        return result;
    }
}
