/*
 * Manages dump truck records and ties them to GPS data. Callers can page, list, fetch, upsert,
 * sync and delete trucks. SetAsync and SyncAsync both funnel writes through the private AddAsync
 * and UpdateAsync, which enforce per-owner/per-project uniqueness of AssetNo, Number and GpsNo.
 * The GPS side has three paths: forwarded 51GPS alarm messages, periodic last-position polling and
 * mileage aggregation. These write position, state and mileage columns on the truck rows, and
 * alarm positions are handed to WriteTruckLogAsync, which publishes them over CAP. The
 * ICapPublisher and IGps51Client are resolved from the service provider at the point of use rather
 * than injected.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Furion.DependencyInjection;
using Furion.DynamicApiController;
using Furion.FriendlyException;
using Mapster;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using SqlSugar;
using RenneVik.CAP;
using RenneVik.DataAccess.SqlSugar;
using RenneVik.Earthwork.DataEntity;
using RenneVik.Earthwork.Gps51;
using RenneVik.Earthwork.Gps51.Request;
using RenneVik.Earthwork.Request;
using RenneVik.Earthwork.Response;
using RenneVik.Enums;
using RenneVik.Localization;
using RenneVik.Request;
using RenneVik.Service;

namespace RenneVik.Earthwork.Service
{
    /// <summary>
    /// 土方车服务类
    /// </summary>
    [ApiDescriptionSettings("Earthwork", Module = "earthwork")]
    [Description("土方车服务类")]
    [DisplayName("土方车服务类")]
    public class DumpTruckService : BaseService, IDumpTruckService
    {
        /// <summary>
        /// Kept so that ICapPublisher and IGps51Client can be resolved on demand inside individual
        /// methods.
        /// </summary>
        private readonly IServiceProvider _provider;
        private readonly ISqlSugarRepository<DumpTruck> _repository;

        public DumpTruckService(IServiceProvider provider, ISqlSugarRepository<DumpTruck> repository)
            : base(provider)
        {
            _provider = provider;
            _repository = repository;
        }

        /// <summary>
        /// 获取土方车分页列表
        /// </summary>
        /// <param name="request"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        [ApiDescriptionSettings(Name = "page")]
        [DisplayName("获取土方车分页列表")]
        [HttpPost]
        public virtual async Task<IPagedList<DumpTruckItemResponse>> PageAsync(PageDumpTruckRequest request, CancellationToken cancellationToken = default)
        {
            // No Where clause is added before the request-driven ordering and paging, with "Id"
            // passed to OrderBuilder alongside the request.
            return await _repository.AsQueryable()
                .OrderBuilder(request, "", "Id")
                .ToPagedListAsync<DumpTruck, DumpTruckItemResponse>(request, cancellationToken);

        }

        /// <summary>
        /// 获取土方车列表
        /// </summary>
        /// <param name="request"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        [ApiDescriptionSettings(Name = "list")]
        [DisplayName("获取土方车列表")]
        [HttpPost]
        public virtual async Task<IEnumerable<DumpTruckItemResponse>> GetListAsync(ListDumpTruckRequest request, CancellationToken cancellationToken = default)
        {
            // No filter is added here; rows come back newest ModifyTime first, projected straight
            // to the item response.
            return await _repository.AsQueryable()
                .OrderByDescending(x => x.ModifyTime)
                .Select<DumpTruckItemResponse>()
                .ToListAsync(cancellationToken);
        }


        /// <summary>
        /// 获取单条土方车对象实例
        /// </summary>
        /// <param name="request"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        [ApiDescriptionSettings(Name = "Get")]
        [HttpGet]
        [DisplayName("获取单条土方车对象实例")]
        public virtual Task<DumpTruckResponse> GetAsync([FromQuery] KeyDumpTruckRequest request, CancellationToken cancellationToken = default)
        {
            // A null request is rejected with params_invalid before any query runs.
            if (request is null)
                throw Oops.Oh(ErrorCode.params_invalid);

            return _repository.AsQueryable()
                .Where(x => x.Id == request.Id)
                .Select<DumpTruckResponse>()
                .FirstAsync(cancellationToken);
        }

        /// <summary>
        /// 设置土方车
        /// </summary>
        /// <param name="request"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        [ApiDescriptionSettings(Name = "Set")]
        [HttpPost]
        [DisplayName("设置土方车")]
        public virtual async Task<bool> SetAsync(SetDumpTruckRequest request, CancellationToken cancellationToken = default)
        {
            if (request is null)
                throw Oops.Oh(ErrorCode.params_invalid);
            bool result;
            // When no Id is supplied, an existing row is looked up by natural key, in the order
            // AssetNo, then Number, then GpsNo. Each later lookup runs only if the earlier ones
            // left Id at 0. Each lookup is narrowed to the owner and project only when those ids
            // are positive. For example, Id 0 with AssetNo "A1" matching row 7 sets Id to 7, so
            // the Number and GpsNo lookups are skipped and the row is updated.
            if (request.Id == 0 && request.AssetNo.HasVal())
            {
                request.Id = await _repository.AsQueryable()
                    .WhereIF(request.OwnerId > 0, x => x.OwnerId == request.OwnerId)
                    .WhereIF(request.ProjectId > 0, x => x.ProjectId == request.ProjectId)
                    .Where(x => x.AssetNo == request.AssetNo)
                    .Select(x => x.Id)
                    .FirstAsync(cancellationToken);
            }
            if (request.Id == 0 && request.Number.HasVal())
            {
                request.Id = await _repository.AsQueryable()
                    .WhereIF(request.OwnerId > 0, x => x.OwnerId == request.OwnerId)
                    .WhereIF(request.ProjectId > 0, x => x.ProjectId == request.ProjectId)
                    .Where(x => x.Number == request.Number)
                    .Select(x => x.Id)
                    .FirstAsync(cancellationToken);
            }
            if (request.Id == 0 && request.GpsNo.HasVal())
            {
                request.Id = await _repository.AsQueryable()
                    .WhereIF(request.OwnerId > 0, x => x.OwnerId == request.OwnerId)
                    .WhereIF(request.ProjectId > 0, x => x.ProjectId == request.ProjectId)
                    .Where(x => x.GpsNo == request.GpsNo)
                    .Select(x => x.Id)
                    .FirstAsync(cancellationToken);
            }
            // A positive Id that no longer exists in the table falls through to an insert instead
            // of an update.
            if (request.Id > 0)
            {
                if (await _repository.IsAnyAsync(x => x.Id == request.Id, cancellationToken))
                {
                    result = await UpdateAsync(request, cancellationToken);
                }
                else
                {
                    (result, _) = await AddAsync(request, cancellationToken);
                }
            }
            else
            {
                (result, _) = await AddAsync(request, cancellationToken);
            }
            // The SetFuelCnsm event is published only when the write succeeded and the request
            // carries no positive UserId. After an insert, AddAsync has already copied the new key
            // into request.Id, so the reload below reads the freshly inserted row.
            if (result && (request.UserId <= 0))
            {
                var capPublisher = _provider.GetRequiredService<ICapPublisher>();
                var item = await _repository.GetByIdAsync(request.Id, cancellationToken);
                // The event's AssetNo prefers the stored GpsNo and uses AssetNo only when GpsNo
                // has no value. Number is sent both as Number and as Vehicle. UserId comes from
                // the current user when there is one, otherwise from the request.
                await capPublisher.PublishAsync("SetFuelCnsm", new
                {
                    item.Id,
                    AssetNo = item.GpsNo.HasVal() ? item.GpsNo : item.AssetNo,
                    Number = item.Number,
                    Type = 16,
                    Vehicle = item.Number,
                    item.Notes,
                    item.OwnerId,
                    item.ProjectId,
                    UserId = User?.UserId ?? request.UserId
                }, cancellationToken: cancellationToken);
            }
            return result;
        }

        /// <summary>
        /// 同步土方车
        /// </summary>
        /// <param name="request"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        [NonAction]
        [DisplayName("同步土方车")]
        public virtual async Task<bool> SyncAsync(SyncRequest<SetDumpTruckRequest> request, CancellationToken cancellationToken = default)
        {
            // Starts as a failure, so the method returns false for a delete without a BusinessId,
            // an upsert without Data, or any failed write.
            SyncResult syncResult = SyncResult.Fail(request.TableName, request.Id, request.BusinessId);
            // A deletion message needs a positive BusinessId. DeleteAsync throws item_invalid when
            // that row is missing, and the exception propagates out of the sync.
            if (request.IsDeleted && request.BusinessId > 0)
            {
                var result = await DeleteAsync(new KeyDumpTruckRequest { Id = request.BusinessId }, cancellationToken);
                syncResult = result ? SyncResult.Success(request.TableName, request.Id, request.BusinessId) : SyncResult.Fail(request.TableName, request.Id, request.BusinessId);
            }
            else if (!request.IsDeleted && request.Data.HasVal())
            {
                // A positive BusinessId overrides whatever Id the payload carries, so the
                // message's target row wins over the data's own key.
                if (request.BusinessId > 0)
                {
                    request.Data.Id = request.BusinessId;
                }
                if (request.Data.Id > 0)
                {
                    if (await _repository.IsAnyAsync(x => x.Id == request.Data.Id, cancellationToken))
                    {
                        // BusinessId is set to the updated row's id so the published result names
                        // the row actually written.
                        request.BusinessId = request.Data.Id;
                        var result = await UpdateAsync(request.Data, cancellationToken);
                        syncResult = result ? SyncResult.Success(request.TableName, request.Id, request.BusinessId) : SyncResult.Fail(request.TableName, request.Id, request.BusinessId);
                    }
                    else
                    {
                        // The payload's Id points to a row that does not exist, so it is inserted
                        // instead. On success BusinessId takes the newly generated key.
                        var (isAdded, id) = await AddAsync(request.Data, cancellationToken);
                        if (isAdded)
                        {
                            request.BusinessId = id;
                        }
                        syncResult = isAdded ? SyncResult.Success(request.TableName, request.Id, request.BusinessId) : SyncResult.Fail(request.TableName, request.Id, request.BusinessId);
                    }
                }
                else
                {
                    // With no usable Id at all, the payload is inserted. A uniqueness clash in
                    // AddAsync throws record_exist rather than producing a Fail result.
                    var (isAdded, id) = await AddAsync(request.Data, cancellationToken);
                    if (isAdded)
                    {
                        request.BusinessId = id;
                    }
                    syncResult = isAdded ? SyncResult.Success(request.TableName, request.Id, request.BusinessId) : SyncResult.Fail(request.TableName, request.Id, request.BusinessId);
                }
            }
            // The result is published, and true returned, only for a successful sync with a
            // non-blank ResultEventId. Failures are never published here.
            if (syncResult is not null && syncResult.SyncStatus == SyncStatus.Success && !string.IsNullOrWhiteSpace(request.ResultEventId))
            {
                await MessageCenter.PublishSyncResultAsync(request.ResultEventId, syncResult, cancellationToken);
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// 删除土方车
        /// </summary>
        /// <param name="request"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        [ApiDescriptionSettings(Name = "Delete")]
        [HttpDelete]
        [DisplayName("删除土方车")]
        public virtual async Task<bool> DeleteAsync([FromQuery] KeyDumpTruckRequest request, CancellationToken cancellationToken = default)
        {
            if (request is null)
                throw Oops.Oh(ErrorCode.params_invalid);
            // The row is loaded first so a missing id can be reported as item_invalid instead of a
            // silent no-op.
            var item = await _repository.AsQueryable().Where(x => x.Id == request.Id).FirstAsync(cancellationToken);
            if (!item.HasVal())
                throw Oops.Oh(ErrorCode.item_invalid);

            // Succeeds only when FakeDeleteAsync reports more than zero affected rows.
            return await _repository.FakeDeleteAsync(item, cancellationToken) > 0;
        }


        /// <summary>
        /// Inserts a truck after checking that no row in the same scope already uses its AssetNo,
        /// Number or GpsNo. It returns the success flag and the new key, or 0 on failure, and also
        /// writes the key back into request.Id for callers that keep using the request.
        /// </summary>
        private async Task<(bool result, long id)> AddAsync(SetDumpTruckRequest request, CancellationToken cancellationToken = default)
        {
            if (request is null)
                throw Oops.Oh(ErrorCode.params_invalid);

            // Each uniqueness check runs only when that field has a value, and is scoped to
            // OwnerId and ProjectId only when they are positive. With both ids at 0 the check
            // spans every owner and project. Any hit throws record_exist.
            if (request.AssetNo.HasVal() && await _repository.AsQueryable()
                .WhereIF(request.OwnerId > 0, x => x.OwnerId == request.OwnerId)
                .WhereIF(request.ProjectId > 0, x => x.ProjectId == request.ProjectId)
                .Where(x => x.AssetNo == request.AssetNo)
                .AnyAsync(cancellationToken)
                .ConfigureAwait(false))
                throw Oops.Oh(ErrorCode.record_exist);
            if (request.Number.HasVal() && await _repository.AsQueryable()
                .WhereIF(request.OwnerId > 0, x => x.OwnerId == request.OwnerId)
                .WhereIF(request.ProjectId > 0, x => x.ProjectId == request.ProjectId)
                .Where(x => x.Number == request.Number)
                .AnyAsync(cancellationToken)
                .ConfigureAwait(false))
                throw Oops.Oh(ErrorCode.record_exist);

            if (request.GpsNo.HasVal() && await _repository.AsQueryable()
                .WhereIF(request.OwnerId > 0, x => x.OwnerId == request.OwnerId)
                .WhereIF(request.ProjectId > 0, x => x.ProjectId == request.ProjectId)
                .Where(x => x.GpsNo == request.GpsNo)
                .AnyAsync(cancellationToken)
                .ConfigureAwait(false))
                throw Oops.Oh(ErrorCode.record_exist);

            var item = request.Adapt<DumpTruck>();
            bool result = false;
            // The insert counts as successful only if the mapped entity has a positive Id
            // afterwards. A true insert that leaves Id at 0 still yields (false, 0).
            if (item.HasVal() && await _repository.InsertAsync(item, cancellationToken).ConfigureAwait(false))
            {
                result = item.Id > 0;
            }
            if (result)
            {
                request.Id = item.Id;
            }
            return (result, result ? item.Id : 0L);
        }
        /// <summary>
        /// Updates an existing truck in place. It runs the same scoped uniqueness checks as
        /// AddAsync but excludes the row being updated, so a truck may keep its own AssetNo, Number
        /// and GpsNo.
        /// </summary>
        private async Task<bool> UpdateAsync(SetDumpTruckRequest request, CancellationToken cancellationToken = default)
        {
            if (request is null)
                throw Oops.Oh(ErrorCode.params_invalid);

            if (request.AssetNo.HasVal() && await _repository.AsQueryable()
                .WhereIF(request.OwnerId > 0, x => x.OwnerId == request.OwnerId)
                .WhereIF(request.ProjectId > 0, x => x.ProjectId == request.ProjectId)
                .Where(x => x.AssetNo == request.AssetNo)
                .Where(x => x.Id != request.Id)
                .AnyAsync(cancellationToken)
                .ConfigureAwait(false))
                throw Oops.Oh(ErrorCode.record_exist);
            if (request.Number.HasVal() && await _repository.AsQueryable()
                .WhereIF(request.OwnerId > 0, x => x.OwnerId == request.OwnerId)
                .WhereIF(request.ProjectId > 0, x => x.ProjectId == request.ProjectId)
                .Where(x => x.Id != request.Id)
                .Where(x => x.Number == request.Number)
                .AnyAsync(cancellationToken)
                .ConfigureAwait(false))
                throw Oops.Oh(ErrorCode.record_exist);

            if (request.GpsNo.HasVal() && await _repository.AsQueryable()
                .WhereIF(request.OwnerId > 0, x => x.OwnerId == request.OwnerId)
                .WhereIF(request.ProjectId > 0, x => x.ProjectId == request.ProjectId)
                .Where(x => x.Id != request.Id)
                .Where(x => x.GpsNo == request.GpsNo)
                .AnyAsync(cancellationToken)
                .ConfigureAwait(false))
                throw Oops.Oh(ErrorCode.record_exist);

            var item = request.Adapt<DumpTruck>();
            bool result = false;
            // ModifyBy and ModifyTime are stamped on the mapped entity so they are written
            // together with the edited fields.
            item.ModifyBy = request.UserId;
            item.ModifyTime = DateTime.Now;
            if (item.HasVal())
            {
                // Only the listed columns can change, so OwnerId, ProjectId and the GPS-derived
                // columns are never touched by an update. IgnoreColumns(true) drops null-valued
                // properties, so a request field left null keeps the stored value. The result is
                // true only when at least one row changed.
                result = await _repository
                    .AsUpdateable(item)
                    .UpdateColumns(it => new
                    {
                        it.Number,
                        it.Photo,
                        it.AssetNo,
                        it.GpsNo,
                        it.Notes,
                        it.CargoCapacity,
                        it.ModifyBy,
                        it.ModifyTime
                    })
                    .IgnoreColumns(true)
                    .ExecuteCommandHasChangeAsync(cancellationToken)
                    .ConfigureAwait(false);
            }
            return result;
        }

        /// <summary>
        /// 获取正常的车辆列表
        /// </summary>
        /// <returns></returns>
        [ApiDescriptionSettings(Name = "EffectiveItems")]
        [HttpGet]
        [DisplayName("获取正常的车辆列表")]
        public async Task<IEnumerable<ValueText<long>>> GetEffectiveItems(CancellationToken cancellationToken = default)
        {
            // Produces value/text pairs of Id and Number for trucks whose IsDisabled flag is
            // false.
            return await _repository.AsQueryable()
                .Where(x => x.IsDisabled == false)
                .Select(s => new ValueText<long> { Value = s.Id, Text = s.Number })
                .ToListAsync(cancellationToken)
                .ConfigureAwait(false);
        }

        /// <summary>
        /// 接收51GPS的实时位置信息
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public async Task<bool> Receive51GpsForwardAsync(ForwardMessageRequest request, CancellationToken cancellationToken = default)
        {
            // A log is written only when at least one of seven alarm flags is set: shock, entering
            // or leaving a landmark, entering, returning to or leaving a line, or overtime
            // parking. Other forwarded messages are accepted and dropped, and the method reports
            // true either way.
            var alarm = request.UniAlarm;
            if (alarm.GetAlarm(AlarmType.ShockAlarm) || alarm.GetAlarm(AlarmType.EnterLandmark) || alarm.GetAlarm(AlarmType.ExitLandmark) || alarm.GetAlarm(AlarmType.EnterLine) || alarm.GetAlarm(AlarmType.ReturnLine) || alarm.GetAlarm(AlarmType.ExitLine) || alarm.GetAlarm(AlarmType.OverTimePark))
            {
                // Here the log is keyed by the GPS device id, whereas GetLastPositionAsync keys
                // its logs by the truck's Id. The coordinate packs longitude, latitude, altitude
                // and course as X, Y, Z and M.
                var log = new SetTruckPositionRequest
                {
                    TruckKey = request.DeviceId,
                    Location = new Point(new CoordinateZM(request.Lon, request.Lat, request.Altitude, request.Course)),
                    Time = new DateTimeOffset(request.ValidPositionTime, TimeSpan.Zero).DateTime,
                };
                await WriteTruckLogAsync(log, cancellationToken);
            }
            return true;
        }

        /// <summary>
        /// Position logs are not written here. They are published on the CAP topic
        /// RenneVik.Earthwork.TruckLog:Write for a subscriber to persist.
        /// </summary>
        private Task WriteTruckLogAsync(SetTruckPositionRequest logRequest, CancellationToken cancellationToken = default)
        {
            var capPublisher = _provider.GetRequiredService<ICapPublisher>();

            return capPublisher.PublishAsync("RenneVik.Earthwork.TruckLog:Write", logRequest, cancellationToken: cancellationToken);
        }

        /// <summary>
        /// 获取车辆得实时位置
        /// </summary>
        [NonAction]
        [DisplayName("获取车辆得实时位置")]
        public async Task GetLastPositionAsync(CancellationToken cancellationToken = default)
        {
            // Only enabled trucks with a non-empty GpsNo are polled. When there are none, the
            // method returns before calling the GPS service.
            var trucks = await _repository.AsQueryable().Where(x => x.IsDisabled == false && SqlFunc.IsNullOrEmpty(x.GpsNo) == false).ToListAsync(cancellationToken).ConfigureAwait(false);
            if (!trucks.HasVal())
            {
                return;
            }
            var gpsClient = _provider.GetRequiredService<IGps51Client>();
            // Distinct device ids mean trucks sharing a GpsNo are requested once, yet each truck
            // row still receives that device's position.
            var deviceIds = trucks.Select(s => s.GpsNo).Distinct();
            var response = await gpsClient.GetLastPositionAsync(0, deviceIds, cancellationToken);
            LastPositionResult? _position = null;
            IList<SetTruckPositionRequest> truckPositions = new List<SetTruckPositionRequest>();
            foreach (var item in trucks)
            {
                // When the response holds several records for a device, the one with the latest
                // ValidPositionTime is used. A missing response or missing device yields null.
                _position = (response.HasVal() && response.Any(g => g.DeviceId == item.GpsNo)) ? response.Where(f => f.DeviceId == item.GpsNo).OrderByDescending(f => f.ValidPositionTime).FirstOrDefault() : null;
                if (_position.HasVal())
                {
                    // The position is stored as a bracketed "lon,lat" string. For example, Callon
                    // 113.5 and Callat 22.1 become "[113.5,22.1]".
                    item.CurrentPosition = $"[{_position.Callon},{_position.Callat}]";
                    item.CurrentTotaloil = (decimal)_position.Totaloil;
                    item.Speed = _position.Speed;
                    // A Moving value of 0 maps to Alarm and any other value to Online. Only Alarm
                    // trucks get a position log queued.
                    item.State = _position.Moving == 0 ? DeviceStatus.Alarm : DeviceStatus.Online;
                    if (item.State == DeviceStatus.Alarm)
                    {
                        truckPositions.Add(new SetTruckPositionRequest
                        {
                            TruckKey = item.Id.ToString(),
                            Location = new Point(new CoordinateZM(_position.Callon, _position.Callat, _position.Altitude, _position.Course)),
                            Time = _position.ValidPositionTime,
                        });
                    }
                }
                else
                {
                    // A truck with no record in the response is marked Offline. Its other position
                    // columns keep their previous values, because the entity was loaded from the
                    // table.
                    item.State = DeviceStatus.Offline;
                }
            }
            // All polled trucks are written in one batch, limited to the four GPS-derived columns.
            var result = await _repository
                .AsUpdateable(trucks)
                .UpdateColumns(it => new
                {
                    it.CurrentPosition,
                    it.CurrentTotaloil,
                    it.Speed,
                    it.State
                })
                .ExecuteCommandHasChangeAsync(cancellationToken)
                .ConfigureAwait(false);

            // Queued alarm logs are published one at a time, and only if the batch update reported
            // a change. If nothing changed, the queued logs are discarded.
            if (result && truckPositions.HasVal())
            {
                foreach (var item in truckPositions)
                {
                    await WriteTruckLogAsync(item, cancellationToken);
                }
            }
        }
        /// <summary>
        /// 获取设备的里程信息
        /// </summary>
        [NonAction]
        [DisplayName("获取设备的里程信息")]
        public async Task<IEnumerable<AnalyzeMileageDetailResponse>> QueryMileageDetailAsync(CancellationToken cancellationToken = default)
        {
            // Selects only Id and GpsNo for enabled trucks that have a GpsNo, and returns null
            // rather than an empty sequence when there are none.
            var ids = await _repository.AsQueryable().Where(x => x.IsDisabled == false && SqlFunc.IsNullOrEmpty(x.GpsNo) == false).Select(s => new { s.Id, s.GpsNo }).ToListAsync(cancellationToken).ConfigureAwait(false);
            if (!ids.HasVal())
            {
                return null;
            }
            // Every entry shares one timestamp as both BeginDate and EndDate.
            DateTime _dt = DateTime.Now;
            return ids.Select(s => new AnalyzeMileageDetailResponse
            {
                Id = s.Id,
                GpsNo = s.GpsNo,
                BeginDate = _dt,
                EndDate = _dt
            });
        }

        /// <summary>
        /// 解析设备的里程信息
        /// </summary>
        [NonAction]
        [DisplayName("解析设备的里程信息")]
        public async Task AnalyzeMileageDetailAsync(AnalyzeMileageDetailResponse request, CancellationToken cancellationToken = default)
        {
            // Asks the GPS service for the device's mileage records in the given range. It returns
            // without writing when the response or its record list has no value.
            var gpsClient = _provider.GetRequiredService<IGps51Client>();
            var response = await gpsClient.QueryMileageDetailAsync(new MileageDetailRequest { DeviceId = request.GpsNo, BeginDate = request.BeginDate, EndDate = request.EndDate }, cancellationToken);
            if (!response.HasVal() || !response.Records.HasVal())
            {
                return;
            }
            // Distance and accumulated values are summed across all returned records. For example,
            // records of 12.5 and 7.5 store a Totaldistance of 20.
            var item = new DumpTruck
            {
                Id = request.Id,
                Totaldistance = response.Records.Sum(s => s.TotalDistance),
                Totalacc = response.Records.Sum(s => s.TotalAcc),
            };
            // The sparse entity carries only Id and the two totals. Restricting the update to
            // those columns keeps every other column of the row untouched.
            await _repository
                .AsUpdateable(item)
                .UpdateColumns(it => new
                {
                    it.Totaldistance,
                    it.Totalacc
                })
                .ExecuteCommandAsync(cancellationToken)
                .ConfigureAwait(false);
        }
    }
}
