/*
 * Decides which work-area fences on a construction project a dump truck is inside, and turns each
 * GPS position into check-in and check-out records for those areas. Each project's fence polygons
 * are read from a per-project cache. The cache is rebuilt from the WorkArea table when it is
 * empty, when the truck's last area is missing from it, or when RefreshAsync is called.
 * GetTruckLogAsync resolves the truck and its project, reads the truck's newest log, and compares
 * the position with that log's area and then with the other fences. It returns records to update
 * or insert rather than writing them. CheckIntersectionAsync uses the same polygons to find fences
 * that overlap a fence being saved.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using Furion.DependencyInjection;
using Mapster;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using SqlSugar;
using RenneVik.DataAccess.SqlSugar;
using RenneVik.Earthwork;
using RenneVik.Earthwork.DataEntity;
using RenneVik.Earthwork.Request;
using RenneVik.Earthwork.Response;
using RenneVik.Caching;
using RenneVik.Enums;
using NetTopologySuite.Geometries;

namespace RenneVik.Earthwork.Service.Service;

public class GeoFenceService : Abstraction.IGeoFenceService, global::RenneVik.Service.IService, ITransient, IPrivateDependency
{
    /// <summary>
    /// 服务提供者接口，用于在服务构造函数中注入所需的服务
    /// </summary>
    readonly IServiceProvider _provider;

    /// <summary>
    /// 缓存对象, 用于缓存作业面坐标
    /// </summary>
    readonly ICache _cache;

    /// <summary>
    /// 日志记录器, 用于记录日志
    /// </summary>
    readonly Microsoft.Extensions.Logging.ILogger _logger;

    /// <summary>
    /// 围栏作业面缓存键
    /// </summary>
    const string GeoFenceAreaCacheKey = "RenneVik.Earthwork.GeoFenceArea:{0}";

    /// <summary>
    /// 无效围栏的默认提示
    /// </summary>
    const string InvalidFenceMessage = "无效的围栏坐标数据，请检查以下可能问题：\n1. 多边形边界是否闭合\n2. 是否存在无效坐标（如NaN值）\n3. 是否包含自相交环";

    /// <summary>
    /// 围栏服务构造函数
    /// </summary>
    /// <param name="provider"></param>
    /// <param name="cache"></param>
    /// <param name="logger"></param>
    public GeoFenceService(IServiceProvider provider, ICache cache, Microsoft.Extensions.Logging.ILogger<GeoFenceService> logger)
    {
        _provider = provider;
        _cache = cache;
        _logger = logger;
    }

    #region 通用功能
    /// <summary>
    /// 检查围栏范围是否重叠
    /// </summary>
    /// <param name="request"></param>
    /// <param name="projectId"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    /// <exception cref="ArgumentException"></exception>
    public async Task<IEnumerable<long>> CheckIntersectionAsync(SetBaseWorkAreaRequest request, long projectId, CancellationToken cancellationToken = default)
    {
        // Stays null unless an overlap is found, so callers get null rather than an empty sequence
        // when nothing overlaps.
        IList<long> result = default;

        var polygons = await GetGeoFenceAreaAsync(projectId, cancellationToken);
        var polygon1 = request.FenceAreaItems.ToGeoPolygon();
        // InteriorPoint is a point that lies inside the polygon even when the shape is concave,
        // unlike the centroid. It is written to the request before the validity check below.
        request.CenterCoordinate = polygon1.InteriorPoint.ToCoordinatePoint();

        if (!polygon1.IsValid)
            throw new ArgumentException(L.Get("Invalid_Fence", InvalidFenceMessage), "polygon");

        if (polygons.HasVal())
        {
            foreach (var item in polygons)
            {
                //当前围栏不判断重叠
                if (request.Id > 0 && item.Key == request.Id)
                    continue;

                // CheckIntersection also validates the cached polygon, so one invalid stored fence
                // makes this whole call throw.
                if (CheckIntersection(item.Value, polygon1))
                {
                    result ??= new List<long>();

                    result.Add(item.Key);
                }
            }
        }

        return result;
    }
    #endregion

    #region 卡车作业时间和区域记录
    /// <summary>
    /// 获取卡车的区域签到记录
    /// </summary>
    /// <param name="request"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    public async Task<IEnumerable<TruckLogResponse>> GetTruckLogAsync(SetTruckPositionRequest request, CancellationToken cancellationToken = default)
    {
        IList<string> wrapperLines = [];
        string lineFormat = "##{0}## {1}";

        //1. 获取卡车主键
        var truckKey = await GetTruckIdAsync(request.TruckKey, cancellationToken);

        // A null key or a non-positive id means no enabled truck matched the key. The caller then
        // gets null instead of a list.
        if (truckKey == null || truckKey.Key <= 0)
        {
            return null;
        }

        wrapperLines.Add(string.Format(lineFormat, "土方车 ID", truckKey.Key));
        wrapperLines.Add(string.Format(lineFormat, "项目 ID", truckKey.Value));

        //2. 获取卡车上次签到的作业面记录
        var lastLog = await GetTruckLastAreaAsync(truckKey, cancellationToken);
        wrapperLines.Add(string.Format(lineFormat, "最后区域日志", Newtonsoft.Json.JsonConvert.SerializeObject(lastLog, JsonConstant.CacheSerializerSettings)));

        // Zero means the truck has no previous log, and the code below treats it as never having
        // been inside an area.
        var lastInsideAreaId = lastLog.HasVal() ? lastLog.AreaId : 0;

        //3. 获取作业面 GPS 围栏数据
        var polygons = await GetGeoFenceAreaAsync(truckKey.Value, cancellationToken);

        //如果缓存中没有作业面，重新加载
        if (lastInsideAreaId > 0 && !polygons.ContainsKey(lastInsideAreaId))
        {
            // The cached dictionary may be older than the area the truck last entered, so it is
            // reloaded from the database. If the area is still absent, it is now disabled or
            // deleted.
            polygons = await GetOrReloadAsync(truckKey.Value, cancellationToken);
        }

        wrapperLines.Add(string.Format(lineFormat, "项目作业面", Newtonsoft.Json.JsonConvert.SerializeObject(polygons, JsonConstant.CacheSerializerSettings)));

        Point currentPoint = request.Location;

        wrapperLines.Add(string.Format(lineFormat, "当前位置", Newtonsoft.Json.JsonConvert.SerializeObject(currentPoint, JsonConstant.CacheSerializerSettings)));

        IList<TruckLogResponse> logs = [];

        //车辆上次签到过作业面
        // The last area may since have been disabled or deleted: then there is no visit to continue.
        if (lastInsideAreaId > 0 && polygons.TryGetValue(lastInsideAreaId, out var area))
        {
            wrapperLines.Add(string.Format(lineFormat, "最后区域日志", Newtonsoft.Json.JsonConvert.SerializeObject(lastLog, JsonConstant.CacheSerializerSettings)));

            //当前位置处于作业面内
            if (area.Contains(currentPoint))
            {
                //作业区内出围时间为空表示未完成卸土作业
                if (lastLog.OutTime.IsEmpty())
                {
                    //记录时间点
                    var noteTime = lastLog.InTime.HasVal() ? new DateTime(Math.Min(request.Time.Ticks, lastLog.InTime.Ticks)) : new DateTime(request.Time.Ticks);
                    //时间相同，表示长期没有出围，不重复签到
                    if (!DateTime.Equals(lastLog.InTime, noteTime))
                    {
                        logs.Add(new TruckLogResponse()
                        {
                            Id = lastLog.Id,
                            TruckId = lastLog.TruckId,
                            AreaId = lastLog.AreaId,
                            InTime = noteTime,
                            OutTime = lastLog.OutTime,
                            IsValid = lastLog.IsValid,
                            OwnerId = lastLog.OwnerId,
                            ProjectId = lastLog.ProjectId,
                            Notes = lastLog.Notes,
                            CreateBy = lastLog.CreateBy,
                            CreateTime = lastLog.CreateTime,
                            ModifyBy = 0,
                            ModifyTime = DateTime.Now,
                            UpdateType = 1
                        });
                    }

                    // While a visit is still open and the truck is inside it, no other area is
                    // checked. The result is this list, which may be empty.
                    return logs;
                }
                else if (request.Time <= lastLog.OutTime)
                {
                    // The last visit is already closed and this position is not after its exit:
                    // no record is produced. A later one opens a new visit of the same area below.
                    return default;
                }

            }
            else //当前位置未处于作业面内，上次签到的出围时间无或者不等于入围时间， 表示尚未记录本次签到时间
            {
                // Positions reported at or before the entry time cannot close the visit and are
                // ignored.
                if (request.Time > lastLog.InTime)
                {
                    //记录时间点
                    var outTime = lastLog.OutTime.HasVal() ? new DateTime(Math.Min(request.Time.Ticks, lastLog.OutTime.Ticks)) : new DateTime(request.Time.Ticks);
                    //时间相同，表示长期没有出围，不重复签到
                    if (!DateTime.Equals(lastLog.OutTime, outTime))
                    {
                        // UpdateType 2 marks a closing update of the existing row. Closing also
                        // sets IsValid to true, while new entries start as false. Execution then
                        // continues, so the same call can also open a visit in another area.
                        logs.Add(new TruckLogResponse()
                        {
                            Id = lastLog.Id,
                            TruckId = lastLog.TruckId,
                            AreaId = lastLog.AreaId,
                            InTime = lastLog.InTime,
                            OutTime = outTime,
                            IsValid = true,
                            OwnerId = lastLog.OwnerId,
                            ProjectId = lastLog.ProjectId,
                            Notes = lastLog.Notes,
                            CreateBy = lastLog.CreateBy,
                            CreateTime = lastLog.CreateTime,
                            ModifyBy = 0,
                            ModifyTime = DateTime.Now,
                            UpdateType = 2
                        });
                    }
                }
            }

        }

        //当前位置是否处于作业面中, 排除上次作业面
        // The last area is left out only while its visit is still open.
        var currentArea = polygons.Where(p => lastInsideAreaId <= 0 || p.Key != lastInsideAreaId || lastLog.OutTime.HasVal()).Where(p => p.Value.Contains(currentPoint)).FirstOrDefault();

        wrapperLines.Add(string.Format(lineFormat, "当前所在区域", currentArea.HasVal() ? currentArea.Key.ToString() : "无"));

        //不能同时处于多个作业面中
        if (currentArea.HasVal())
        {
            // The WorkArea row is loaded to copy its owner and project onto the new log instead of
            // using the truck's project.
            var areaInfo = await GetWorkAreaAsync(currentArea.Key, cancellationToken);
            //当前位置处于新的作业面内，则签到新的作业面
            logs.Add(new TruckLogResponse()
            {
                Id = 0,
                TruckId = truckKey.Key,
                AreaId = areaInfo.Id,
                InTime = request.Time,
                OutTime = SqlDateTime.MinValue.Value,
                IsValid = false,
                OwnerId = areaInfo.OwnerId,
                ProjectId = areaInfo.ProjectId,
                Notes = string.Empty,
                CreateBy = 0,
                CreateTime = DateTime.Now,
                ModifyBy = 0,
                ModifyTime = DateTime.Now,
            });
        }

        wrapperLines.Add(string.Format(lineFormat, "生成日志记录", Newtonsoft.Json.JsonConvert.SerializeObject(logs, JsonConstant.CacheSerializerSettings)));
        // Every branch that reaches this point writes the collected trace lines as one wrapped log
        // entry. The early returns above skip this log entry.
        _logger.LogInformation(Furion.Templates.TP.Wrapper("生成车辆区域日志", "处理车辆位置数据并生成区域日志", [.. wrapperLines]));

        return logs;
    }

    /// <summary>
    /// 刷新某个项目的作业面
    /// </summary>
    /// <param name="projectId"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    public Task RefreshAsync(long projectId, CancellationToken cancellationToken = default)
    {
        // Always drops and rebuilds the project's cache, whether or not it held data.
        return GetOrReloadAsync(projectId, cancellationToken);
    }

    #endregion

    #region 私有方法

    /// <summary>
    /// 获取作业范围多边形缓存
    /// </summary>
    /// <param name="projectId"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    async Task<IDictionary<long, Polygon>> GetGeoFenceAreaAsync(long projectId, CancellationToken cancellationToken = default)
    {
        var cacheKey = string.Format(GeoFenceAreaCacheKey, projectId);

        IDictionary<long, Polygon> result = await _cache.RetrieveAsync<IDictionary<long, Polygon>>(cacheKey, cancellationToken);

        // A missing entry and an empty dictionary both lead to a database reload. A project with
        // no stored areas therefore reaches the database on each read.
        if (result.IsEmpty())
        {
            result = await GetOrReloadAsync(projectId, cancellationToken);
        }

        return result;
    }

    /// <summary>
    /// 获取多边形缓存，并加载缓存
    /// </summary>
    /// <param name="projectId"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    async Task<IDictionary<long, Polygon>> GetOrReloadAsync(long projectId, CancellationToken cancellationToken = default)
    {
        var cacheKey = string.Format(GeoFenceAreaCacheKey, projectId);
        /*
         * 1. 加载缓存前，先清除旧缓存
         */

        _ = await _cache.RemoveAsync(cacheKey, cancellationToken);

        /*
         * 2. 重新加载数据库数据，并存储缓存
         */

        IDictionary<long, Polygon> result = new Dictionary<long, Polygon>();

        // Only areas that are neither deleted nor disabled are loaded, so turning an area off
        // removes it from the fence checks after the next reload.
        var workAreas = await _provider.GetService<ISqlSugarRepository<WorkArea>>().AsQueryable().Where(g => g.IsDeleted == false && g.IsDisabled == false)
            .Where(g => g.ProjectId == projectId)
            .Select(g => new KeyValue<long, Polygon>()
            {
                Key = g.Id,
                Value = g.FenceArea
            })
            .ToListAsync(cancellationToken);

        if (workAreas.HasVal())
        {
            foreach (var item in workAreas)
            {
                // Areas with no fence geometry are left out. TryAdd keeps the first polygon if an
                // id appears twice instead of throwing.
                if (item.Value.HasVal())
                    result.TryAdd(item.Key, item.Value);
            }
            //缓存围栏作业面
            await _cache.StoreAsync(cacheKey, result, cancellationToken: cancellationToken);
        }

        return result;
    }

    /// <summary>
    /// 获取作业区数据
    /// </summary>
    /// <param name="areaId"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    Task<WorkArea> GetWorkAreaAsync(long areaId, CancellationToken cancellationToken = default)
    {
        return _provider.GetService<ISqlSugarRepository<WorkArea>>().GetByIdAsync(areaId, cancellationToken);
    }

    /// <summary>
    /// 获取上次记录的车辆签到的作业面 ID, 未引用
    /// </summary>
    /// <param name="truckKey"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    async Task<long> GetTruckInsideAreaAsync(KeyValue<long, long> truckKey, CancellationToken cancellationToken = default)
    {
        // The project filter applies only when a positive project id is given. Otherwise the
        // truck's logs from every project are considered. The newest entry time decides which log
        // is used.
        var result = await _provider.GetService<ISqlSugarRepository<TruckLog>>().AsQueryable()
            .WhereIF(truckKey.Value > 0, g => g.ProjectId == truckKey.Value)
            .Where(g => g.TruckId == truckKey.Key)
            .OrderBy(g => g.InTime, OrderByType.Desc)
            .Select(g => new KeyValue<long, long>
            {
                Key = g.Id,
                Value = g.AreaId
            }).FirstAsync(cancellationToken);

        // Returns the area id of that log, or 0 when the truck has no log.
        return result.HasVal() ? result.Value : 0;
    }

    /// <summary>
    /// 获取车辆最后的作业记录
    /// </summary>
    /// <param name="truckKey"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    Task<TruckLog> GetTruckLastAreaAsync(KeyValue<long, long> truckKey, CancellationToken cancellationToken = default)
    {
        // Uses the same filter and order as the area-id lookup, but returns the whole log row, or
        // the default when none exists.
        return _provider.GetService<ISqlSugarRepository<TruckLog>>().AsQueryable()
            .WhereIF(truckKey.Value > 0, g => g.ProjectId == truckKey.Value)
            .Where(g => g.TruckId == truckKey.Key)
            .OrderBy(g => g.InTime, OrderByType.Desc)
            .FirstAsync(cancellationToken);
    }

    /// <summary>
    /// 获取车辆 ID
    /// </summary>
    /// <param name="key"></param>
    /// <param name="cancellationToken"></param>
    /// <returns></returns>
    async Task<KeyValue<long, long>> GetTruckIdAsync(string key, CancellationToken cancellationToken = default)
    {
        // A numeric key is tried first as a primary key. This takes an existence check followed by
        // a second query.
        if (key.IsNumeric())
        {
            var truckId = key.ToLong();
            //判断id是否匹配
            if (await _provider.GetService<ISqlSugarRepository<DumpTruck>>().IsAnyAsync(x => x.IsDeleted == false && x.IsDisabled == false && x.Id == truckId, cancellationToken))
            {
                return await _provider.GetService<ISqlSugarRepository<DumpTruck>>().AsQueryable().Where(x => x.IsDeleted == false && x.IsDisabled == false && x.Id == truckId).Select(x => new KeyValue<long, long>
                {
                    Key = x.Id,
                    Value = x.ProjectId
                }).FirstAsync(cancellationToken);
            }
        }
        // Reached for non-numeric keys and for numeric keys that match no enabled truck id. The
        // key is then compared with the truck number, GPS number and asset number, and the most
        // recently modified truck wins when several match.
        return await _provider.GetService<ISqlSugarRepository<DumpTruck>>().AsQueryable().Where(x => x.IsDeleted == false && x.IsDisabled == false).Where(x => x.Number == key || x.GpsNo == key || x.AssetNo == key).OrderByDescending(x => x.ModifyTime).Select(x => new KeyValue<long, long>
        {
            Key = x.Id,
            Value = x.ProjectId
        }).FirstAsync(cancellationToken);
    }

    /// <summary>
    /// 判断范围1是否与范围2相交
    /// </summary>
    /// <param name="geometry1"></param>
    /// <param name="geometry2"></param>
    /// <returns></returns>
    /// <exception cref="ArgumentException"></exception>
    bool CheckIntersection(Geometry geometry1, Geometry geometry2)
    {
        // Both shapes are validated because intersection results on invalid polygons
        // (self-intersecting or unclosed rings) are unreliable. The thrown message is the shared
        // invalid-fence text.
        if (!geometry1.IsValid)
            throw new ArgumentException(L.Get("Invalid_Fence", InvalidFenceMessage), nameof(geometry1));

        if (!geometry2.IsValid)
            throw new ArgumentException(L.Get("Invalid_Fence", InvalidFenceMessage), nameof(geometry2));

        //是否相交
        return geometry1.Intersects(geometry2);
    }
    #endregion
}
