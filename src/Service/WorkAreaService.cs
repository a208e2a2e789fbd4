/*
 * Serves HTTP endpoints that manage work-area records, report on the hauling logs that touch them,
 * and sync each area's polygon to the GPS service as a geofence. Disabling, deleting, adding and
 * updating an area first write the repository, then pass the project id and whether the write
 * changed anything to RefreshGeoFenceAsync, whose answer becomes the result. The statistics and
 * export endpoints share one pipeline. ConvertTransportCategory turns the requested area
 * categories into transport categories, QueryStatWorkAreas selects the areas, and
 * GetHaulingLogItemsAsync with AddTimeFilter totals each area's finished, non-lubrication logs.
 * SyncGeoFenceAsync creates or edits the remote fence, and OutId records whether one already
 * exists.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Furion.FriendlyException;
using Mapster;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using SqlSugar;
using RenneVik.CAP;
using RenneVik.DataAccess.SqlSugar;
using RenneVik.Earthwork.Client;
using RenneVik.Earthwork.DataEntity;
using RenneVik.Earthwork.Gps51;
using RenneVik.Earthwork.Gps51.Request;
using RenneVik.Earthwork.Request;
using RenneVik.Earthwork.Response;
using RenneVik.Enums;
using RenneVik.Request;
using WorkAreaCategory = RenneVik.Enums.WorkAreaCategory;

namespace RenneVik.Earthwork.Service
{
    /// <summary>
    /// 作业面管理服务类
    /// </summary>
    [Description("作业面管理服务类")]
    [DisplayName("作业面管理服务类")]
    [ApiDescriptionSettings("Earthwork", Module = "earthwork")]
    public partial class WorkAreaService : BaseService, IWorkAreaService, IWorkAreaClient
    {
        /// <summary>
        /// Resolves IGps51Client and IWorkAreaClient at call time inside SyncGeoFenceAsync; the
        /// same provider is also passed to the base service.
        /// </summary>
        private readonly IServiceProvider _provider;
        /// <summary>
        /// Work-area table; GetItemsAsync also uses its Context to join the category table.
        /// </summary>
        private readonly ISqlSugarRepository<WorkArea> _repository;
        /// <summary>
        /// Category rows linked to an area by WAId; GetWorkAreaStatAsync reads them to decide which
        /// category volumes to report.
        /// </summary>
        private readonly ISqlSugarRepository<DataEntity.WorkAreaCategory> _categoryRepository;
        /// <summary>
        /// Hauling logs reference an area through UpAreaId or DownAreaId; every statistic here is
        /// computed from them, and any such reference blocks SetDeleteAsync.
        /// </summary>
        private readonly ISqlSugarRepository<HaulingLog> _haulingLogRepository;



        public WorkAreaService(IServiceProvider provider, ISqlSugarRepository<WorkArea> repository, ISqlSugarRepository<HaulingLog> haulingLogRepository, ISqlSugarRepository<DataEntity.WorkAreaCategory> categoryRepository) : base(provider)
        {
            _provider = provider;
            _repository = repository;
            _haulingLogRepository = haulingLogRepository;
            _categoryRepository = categoryRepository;
        }

        #region 业务方法

        /// <summary>
        /// 设置作业面的禁用状态
        /// </summary>
        /// <param name="request"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        [HttpPost, ApiDescriptionSettings(Name = "Disabled")]
        [DisplayName("设置作业面的禁用状态")]
        public async Task<bool> SetDisabledAsync([FromBody] KeyValuePair<long, bool> request, CancellationToken cancellationToken = default)
        {
            // A missing request or a non-positive key is a bad-argument error (D1000), while a
            // valid key with no row only yields false below.
            if (!request.HasVal() || request.Key <= 0) throw Oops.Oh(ErrorCode.D1000);
            var _model = await _repository.GetByIdAsync(request.Key, cancellationToken).ConfigureAwait(false);
            if (!_model.HasVal()) return false;
            // Asking for the state the row already has returns true without writing or refreshing
            // the geofence.
            if (_model.IsDisabled == request.Value) return true;
            _model.IsDisabled = request.Value;
            // The inner await runs first and updates only IsDisabled. Whether it changed a row is
            // then passed with the project id to RefreshGeoFenceAsync, and that call's result is
            // returned.
            return await RefreshGeoFenceAsync(_model.ProjectId, await _repository.AsUpdateable(_model).UpdateColumns(it => it.IsDisabled).ExecuteCommandAsync(cancellationToken).ConfigureAwait(false) > 0, cancellationToken);
        }

        /// <summary>
        /// Same checks as SetDisabledAsync, applied to IsDisabledStatistics. Here the update count
        /// alone decides the result and no geofence refresh follows.
        /// </summary>
        [HttpPost, ApiDescriptionSettings(Name = "DisabledStat")]
        [DisplayName("设置作业面的禁用统计状态")]
        public async Task<bool> SetDisabledStatAsync([FromBody] KeyValuePair<long, bool> request, CancellationToken cancellationToken = default)
        {
            if (!request.HasVal() || request.Key <= 0) throw Oops.Oh(ErrorCode.D1000);
            var _model = await _repository.GetByIdAsync(request.Key, cancellationToken).ConfigureAwait(false);
            if (!_model.HasVal()) return false;
            if (_model.IsDisabledStatistics == request.Value) return true;
            _model.IsDisabledStatistics = request.Value;
            return await _repository.AsUpdateable(_model).UpdateColumns(it => it.IsDisabledStatistics).ExecuteCommandAsync(cancellationToken).ConfigureAwait(false) > 0;
        }

        /// <summary>
        /// 设置作业面的删除状态
        /// </summary>
        [HttpDelete, ApiDescriptionSettings(Name = "Delete")]
        [DisplayName("设置作业面的删除状态")]
        public async Task<bool> SetDeleteAsync(long id, CancellationToken cancellationToken = default)
        {
            if (id <= 0) throw Oops.Oh(ErrorCode.D1000);
            var _model = await _repository.GetByIdAsync(id, cancellationToken).ConfigureAwait(false);
            if (!_model.HasVal()) return false;
            // An already deleted row returns true at once, before the hauling-log check.
            if (_model.IsDeleted) return true;
            // An area named as either end of any hauling log is kept, and the caller gets a
            // localized error instead of false.
            if (await _haulingLogRepository.IsAnyAsync(g => g.UpAreaId == id || g.DownAreaId == id, cancellationToken).ConfigureAwait(false))
                throw Oops.Oh(L.Get("Work_Area_Is_Use", "作业面已产生运输记录，无法进行删除"));
            _model.IsDeleted = true;
            _model.DeleteBy = User.UserId;
            // Local server time is stored; DeleteBy comes from the current user exposed by the
            // base service.
            _model.DeletedTime = DateTime.Now;
            // Only the three delete columns are written, so the loaded row's other fields stay as
            // stored.
            return await RefreshGeoFenceAsync(_model.ProjectId, await _repository.AsUpdateable(_model).UpdateColumns(it => new { it.IsDeleted, it.DeleteBy, it.DeletedTime }).ExecuteCommandAsync(cancellationToken).ConfigureAwait(false) > 0, cancellationToken);
        }

        /// <summary>
        /// Left-joins each area to its category rows by WAId, so an area with several categories
        /// appears once per category row. Bulk is derived from the category's geometry Type being
        /// 0, not from its Category value.
        /// </summary>
        [HttpGet, ApiDescriptionSettings(Name = "Items")]
        [DisplayName("获取指定项目的作业区列表")]
        public async Task<IEnumerable<WorkAreaCategoryCorrelationResponse>> GetItemsAsync(CancellationToken cancellationToken = default)
        {
            return await _repository.AsQueryable()
                .LeftJoin(_repository.Context.Queryable<DataEntity.WorkAreaCategory>(), (a, b) => a.Id == b.WAId)
                .Select((a, b) => new WorkAreaCategoryCorrelationResponse()
                {
                    Id = a.Id,
                    Name = a.Name,
                    Bulk = b.Type == 0,
                    Category = b.Category,
                    GeometryType = b.Type,
                }).ToListAsync(cancellationToken).ConfigureAwait(false);
        }


        [HttpGet, ApiDescriptionSettings(Name = "EffectiveItems")]
        [DisplayName("获取正常的作业面列表")]
        public async Task<IEnumerable<ValueText<long>>> GetEffectiveItems(CancellationToken cancellationToken = default)
        {
            // Filters only on IsDisabled and projects id/name pairs.
            return await _repository.AsQueryable().Where(g => !g.IsDisabled).Select(s => new ValueText<long>()
            {
                Value = s.Id,
                Text = s.Name
            }).ToListAsync(cancellationToken).ConfigureAwait(false);
        }

        /// <summary>
        /// Builds one area's summary from finished, non-lubrication hauling logs in which the area
        /// is either end: per-category volume, total mileage and oil, and daily oil and volume
        /// series.
        /// </summary>
        [HttpPost, ApiDescriptionSettings(Name = "WorkAreaStat")]
        [DisplayName("获取指定作业区域的统计信息")]
        public async Task<WorkAreaSumStatResponse> GetWorkAreaStatAsync(DateFilterRequest request, CancellationToken cancellationToken = default)
        {
            // A missing request or a non-positive WorkAreaId is a bad-argument error (D1000).
            if (!request.HasVal() || request.WorkAreaId <= 0) throw Oops.Oh(ErrorCode.D1000);

            //分类容量统计
            var areaCategories = await _categoryRepository.AsQueryable().Where(g => g.WAId == request.WorkAreaId && g.Category != WorkAreaCategory.Lubrication).Select(g => new ValueText<WorkAreaCategory, decimal>()
            {
                Value = g.Category,
            }).ToListAsync(cancellationToken);
            // The area's non-lubrication categories seed CategoryVolume with Text not yet set. An
            // area with none is reported as not found (D5000) before any log is read.
            if (!areaCategories.HasVal()) throw Oops.Oh(ErrorCode.D5000);

            // With Type 日期筛选 and both dates set, a log is kept when the end that is this area was
            // entered on a day inside the inclusive range. With 月筛选 and MinDate set, that end's
            // entry month must equal MinDate's yyyyMM. Any other request applies no date filter.
            // StatDate takes the up end's entry day when this area is the up end, otherwise the
            // down end's.
            var logs = await _haulingLogRepository.AsQueryable().Where(g => g.IsFinish && g.Category != TransportCategory.Lubrication)
                .Where(g => g.UpAreaId == request.WorkAreaId || g.DownAreaId == request.WorkAreaId)
                .WhereIF(request.Type == (int)DateFilterType.日期筛选 && request.MinDate.HasValue && request.MaxDate.HasValue, g => ((g.UpAreaId == request.WorkAreaId && g.UpInTime.Date >= request.MinDate.Value.Date && g.UpInTime.Date <= request.MaxDate.Value.Date) || (g.DownAreaId == request.WorkAreaId && g.DownInTime.Date >= request.MinDate.Value.Date && g.DownInTime.Date <= request.MaxDate.Value.Date)))
                .WhereIF(request.Type == (int)DateFilterType.月筛选 && request.MinDate.HasValue, g => ((g.UpAreaId == request.WorkAreaId && g.UpInTime.ToString("yyyyMM") == request.MinDate.Value.ToString("yyyyMM")) || (g.DownAreaId == request.WorkAreaId && g.DownInTime.ToString("yyyyMM") == request.MinDate.Value.ToString("yyyyMM"))))
               .Select(s => new
               {
                   s.Distance,
                   s.Totaloil,
                   s.Volume,
                   s.Category,
                   StatDate = s.UpAreaId == request.WorkAreaId ? s.UpInTime.Date : s.DownInTime.Date,
               })
               .ToListAsync(cancellationToken);

            var stats = new WorkAreaSumStatResponse()
            {
                CategoryVolume = areaCategories,
            };
            // With no matching logs the response carries only the categories; the totals and daily
            // series are not assigned.
            if (!logs.HasVal()) return stats;

            // Mileage and oil are summed over every matched log, whichever end this area is.
            stats.TotalMileage = logs.Sum(f => f.Distance);
            stats.Totaloil = logs.Sum(f => f.Totaloil);

            #region 分组展示
            // Both series group by StatDate, so two logs dated the same day with volumes 10 and 15
            // give one VolumeItems point of 25.
            stats.OilItems = logs.GroupBy(g => g.StatDate, (key, items) => new ValueText<DateTime, decimal>()
            {
                Value = key,
                Text = items.Sum(f => f.Totaloil)
            });
            stats.VolumeItems = logs.GroupBy(g => g.StatDate, (key, items) => new ValueText<DateTime, decimal>()
            {
                Value = key,
                Text = items.Sum(f => f.Volume)
            });
            #endregion
            #region 分类统计
            // Bulk sums FirstHaul and BackHaul logs, and the other two take only their own, so
            // FirstHaul logs of 10 and 20 plus a BackHaul log of 5 give Bulk 35, FirstHaul 30 and
            // BackHaul 5. Any other category keeps its starting Text.
            foreach (var item in stats.CategoryVolume)
            {
                switch (item.Value)
                {
                    case WorkAreaCategory.Bulk:
                        item.Text = logs.Where(f => f.Category == TransportCategory.BackHaul || f.Category == TransportCategory.FirstHaul).Sum(f => f.Volume);
                        break;
                    case WorkAreaCategory.FirstHaul:
                        item.Text = logs.Where(f => f.Category == TransportCategory.FirstHaul).Sum(f => f.Volume);
                        break;
                    case WorkAreaCategory.BackHaul:
                        item.Text = logs.Where(f => f.Category == TransportCategory.BackHaul).Sum(f => f.Volume);
                        break;
                    default:
                        break;
                }
            }
            #endregion

            return stats;
        }

        [DisplayName("分页获取作业面统计")]
        [ApiDescriptionSettings(Name = "WorkAreaPage")]
        [HttpPost]
        public async Task<IPagedList<WorkAreaStatPageResponse>> GetWorkAreaPageAsync(PageWorkAreaStatsRequest request, CancellationToken cancellationToken = default)
        {
            // An empty list from ConvertTransportCategory means the log query applies no category
            // filter.
            List<TransportCategory> _category = ConvertTransportCategory(request.Category);
            // ToPageListAsync fills this with the unpaged row count, used as Total.
            RefAsync<int> _total = 0;
            var result = await QueryStatWorkAreas<WorkAreaStatPageResponse>(_category, request).ToPageListAsync(request.Page, request.Size, _total, cancellationToken);
            // An empty page returns an empty list with Total 0 and skips the hauling-log query.
            if (!result.HasVal())
            {
                return new PagedList<WorkAreaStatPageResponse>()
                {
                    Items = new List<WorkAreaStatPageResponse>(),
                    Page = request.Page,
                    PageSize = request.Size,
                    Total = 0
                };
            }

            // Only the areas on this page are enriched, so only their ids go into the log query.
            return new PagedList<WorkAreaStatPageResponse>()
            {
                Items = await GetHaulingLogItemsAsync(result, _category, request, cancellationToken),
                Page = request.Page,
                PageSize = request.Size,
                Total = _total
            };
        }

        [DisplayName("作业面统计概要信息导出")]
        [ApiDescriptionSettings(Name = "ExportSummary")]
        [HttpPost]
        public async Task<FileResult> ExportWorkAreaStatSummaryAsync(PageWorkAreaStatsRequest request, CancellationToken cancellationToken = default)
        {
            List<TransportCategory> _category = ConvertTransportCategory(request.Category);
            // Unpaged: every area matching the request is exported, and finding none is a
            // not-found error (D5000).
            var result = await QueryStatWorkAreas<ExportWorkAreaStatSummaryResponse>(_category, request).ToListAsync(cancellationToken);
            if (!result.HasVal()) throw Oops.Oh(ErrorCode.D5000);
            // The returned list holds the same objects, now with their log totals filled in.
            result = await GetHaulingLogItemsAsync(result, _category, request, cancellationToken);
            return Excel(result, null);
        }

        [DisplayName("作业面统计详细信息导出")]
        [ApiDescriptionSettings(Name = "ExportDetail")]
        [HttpPost]
        public async Task<FileResult> ExportWorkAreaStatDetailAsync(PageWorkAreaStatsRequest request, CancellationToken cancellationToken = default)
        {
            List<TransportCategory> _category = ConvertTransportCategory(request.Category);
            // Same unpaged selection as the summary export, but each area is later split into
            // per-category rows.
            var items = await QueryStatWorkAreas<WorkAreaStatPageResponse>(_category, request).ToListAsync(cancellationToken);
            if (!items.HasVal()) throw Oops.Oh(ErrorCode.D5000);
            items = await GetHaulingLogItemsAsync(items, _category, request, cancellationToken);
            var result = new List<ExportWorkAreaStatDetailResponse>();
            foreach (var item in items)
            {
                // One row per category group computed by GetHaulingLogItemsAsync for this area.
                result.AddRange(item.CategoryStatItems.Select(s => new ExportWorkAreaStatDetailResponse()
                {
                    Id = item.Id,
                    WorkAreaName = item.WorkAreaName,
                    AreaName = item.AreaName,
                    Category = s.Value,
                    TrainNumber = s.Text.TrainNumber,
                    TotalMileage = s.Text.TotalMileage,
                    Totaloil = s.Text.Totaloil,
                    TotalVolume = s.Text.TotalVolume
                }));
                // An area with more than one category group also gets a total row. For example, 3
                // FirstHaul trips and 2 BackHaul trips give rows of 3 and 2 plus a total row of 5.
                // The total row uses the same -1024 value that ConvertTransportCategory reads as
                // no category.
                if (item.CategoryStatItems.Count > 1)
                {
                    result.Add(new ExportWorkAreaStatDetailResponse()
                    {
                        Id = item.Id,
                        WorkAreaName = item.WorkAreaName,
                        AreaName = item.AreaName,
                        Category = (WorkAreaCategory)(-1024),//-1024表示未指定
                        TrainNumber = item.CategoryStatItems.Sum(s => s.Text.TrainNumber),
                        TotalMileage = item.CategoryStatItems.Sum(s => s.Text.TotalMileage),
                        Totaloil = item.CategoryStatItems.Sum(s => s.Text.Totaloil),
                        TotalVolume = item.CategoryStatItems.Sum(s => s.Text.TotalVolume)
                    });
                }
            }
            // Ordering by area Id first keeps each area's category rows and total row together.
            return Excel(result.OrderBy(o => o.Id).ThenBy(o => o.Category), null);
        }

        /// <summary>
        /// 将作业面类型 转换为运输类型
        /// </summary>
        private List<TransportCategory> ConvertTransportCategory(List<WorkAreaCategory> request)
        {
            List<TransportCategory> _category = new List<TransportCategory>();
            // -1024 anywhere in the list wins over the other entries and returns an empty list,
            // which GetHaulingLogItemsAsync treats as no category filter.
            if (request.Any(g => g == (WorkAreaCategory)(-1024))) return _category;//-1024表示未指定，则查询全部
            // Bulk, or any two or more entries, widens to both haul types; [FirstHaul, BackHaul]
            // and [Bulk] both give [FirstHaul, BackHaul].
            if (request.Any(g => g == WorkAreaCategory.Bulk) || request.Count >= 2)
            {
                _category.Add(TransportCategory.FirstHaul);
                _category.Add(TransportCategory.BackHaul);
            }
            else
            {
                // A single entry maps FirstHaul to FirstHaul and any other value to BackHaul. An
                // empty request skips this loop and returns an empty list, which again means no
                // filter.
                foreach (var item in request)
                {
                    _category.Add(item == WorkAreaCategory.FirstHaul ? TransportCategory.FirstHaul : TransportCategory.BackHaul);
                }
            }
            return _category;
        }

        /// <summary>
        /// Loads, in one query, the finished non-lubrication logs that touch any of the given
        /// areas, narrowed by the category list and by AddTimeFilter. It then totals them per area
        /// in memory on the passed objects.
        /// </summary>
        private async Task<List<T>> GetHaulingLogItemsAsync<T>(IEnumerable<T> items, List<TransportCategory> categories, PageWorkAreaStatsRequest request, CancellationToken cancellationToken = default) where T : WorkAreaStatPageResponse
        {
            var ids = items.Select(s => s.Id);
            var query = _haulingLogRepository.AsQueryable().Where(it => it.IsFinish && it.Category != TransportCategory.Lubrication)
                .WhereIF(categories.Count > 0, it => categories.Contains(it.Category))
                .Where(it => ids.Contains(it.UpAreaId) || ids.Contains(it.DownAreaId));
            var logs = await AddTimeFilter(query, request).ToListAsync(cancellationToken).ConfigureAwait(false);
            var result = items.ToList();
            // With no logs the items come back unchanged, so their totals and CategoryStatItems
            // keep whatever the area query gave them.
            if (logs == null || logs.Count == 0) return result;
            foreach (var item in result)
            {
                // Logs ending at this area (DownAreaId) feed the BackUp fields, and logs starting
                // here (UpAreaId) feed the BackDown fields. A log with this area at both ends
                // counts in both.
                var upLogs = logs.Where(it => it.DownAreaId == item.Id).ToList();
                item.BackUpTotalMileage = upLogs.Sum(s => s.Distance);
                item.BackUpTotaloil = upLogs.Sum(s => s.Totaloil);
                item.BackUpTotalVolume = upLogs.Sum(s => s.Volume);

                var downLogs = logs.Where(it => it.UpAreaId == item.Id).ToList();
                item.BackDownTotalMileage = downLogs.Sum(s => s.Distance);
                item.BackDownTotaloil = downLogs.Sum(s => s.Totaloil);
                item.BackDownTotalVolume = downLogs.Sum(s => s.Volume);

                // Example: one log ending here with volume 10 and two starting here with 4 and 6
                // give BackUpTotalVolume 10, BackDownTotalVolume 10, TotalVolume 20 and
                // TrainNumber 3.
                item.Totaloil = item.BackUpTotaloil + item.BackDownTotaloil;
                item.TotalVolume = item.BackUpTotalVolume + item.BackDownTotalVolume;
                item.TrainNumber = upLogs.Count + downLogs.Count;
                item.TotalMileage = item.BackUpTotalMileage + item.BackDownTotalMileage;
                // One entry per transport category present among this area's logs. FirstHaul is
                // labelled FirstHaul and any other category is labelled BackHaul.
                item.CategoryStatItems = upLogs.Concat(downLogs).GroupBy(g => g.Category).Select(group => new ValueText<WorkAreaCategory, CategoryStatItemResponse>()
                {
                    Value = group.Key == TransportCategory.FirstHaul ? WorkAreaCategory.FirstHaul : WorkAreaCategory.BackHaul,
                    Text = new CategoryStatItemResponse()
                    {
                        TrainNumber = group.Count(),
                        TotalMileage = group.Sum(s => s.Distance),
                        Totaloil = group.Sum(s => s.Totaloil),
                        TotalVolume = group.Sum(s => s.Volume)
                    }
                }).ToList();
            }
            return result;
        }

        /// <summary>
        /// 按统计方式添加运输记录的时间过滤条件
        /// </summary>
        private ISugarQueryable<HaulingLog> AddTimeFilter(ISugarQueryable<HaulingLog> query, PageWorkAreaStatsRequest request)
        {
            // Date mode needs both bounds. A log passes when one of its ends, up or down, was
            // entered on or after the min day and left on or before the max day, with times of day
            // dropped. Which end is the requested area is not checked here.
            if (request.Type == (int)DateFilterType.日期筛选 && request.MinDate.HasValue && request.MaxDate.HasValue)
            {
                var minDate = request.MinDate.Value.Date;
                var maxDate = request.MaxDate.Value.Date;
                query = query.Where(g => (g.UpInTime.Date >= minDate && g.UpOutTime.Date <= maxDate) || (g.DownInTime.Date >= minDate && g.DownOutTime.Date <= maxDate));
            }
            else if (request.Type == (int)DateFilterType.月筛选 && request.MinDate.HasValue)
            {
                // Month mode compares the yyyyMM text of either entry time with MinDate's; MaxDate
                // is not read.
                var yearMonth = request.MinDate.Value.ToString("yyyyMM");
                query = query.Where(g => g.UpInTime.ToString("yyyyMM") == yearMonth || g.DownInTime.ToString("yyyyMM") == yearMonth);
            }
            // Any other Type, or missing dates, leaves the query without a time condition.
            return query;
        }

        /// <summary>
        /// 获取分类ID
        /// </summary>
        /// <param name="category"></param>
        /// <returns></returns>
        /// <exception cref="PlatformNotSupportedException"></exception>
        private int GetCategoryId(WorkAreaCategory category)
        {
            int categoryId;
            // Maps the four supported area categories to fixed ids sent as CategoryId in fence
            // requests. Any other value throws PlatformNotSupportedException, which ends
            // SyncGeoFenceAsync with that exception.
            switch (category)
            {
                case WorkAreaCategory.Bulk:
                    categoryId = 2585;
                    break;
                case WorkAreaCategory.FirstHaul:
                    categoryId = 2586;
                    break;
                case WorkAreaCategory.BackHaul:
                    categoryId = 2587;
                    break;
                case WorkAreaCategory.Lubrication:
                    categoryId = 3667;
                    break;
                default:
                    throw new PlatformNotSupportedException($"不支持的土方业务类型: {category}");
            }

            return categoryId;
        }


        #endregion
        #region 公共方法

        /// <summary>
        /// 获取作业面管理分页列表
        /// </summary>
        /// <param name="request">请求参数</param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        [DisplayName("获取作业面管理分页列表")]
        [ApiDescriptionSettings(Name = "page"), HttpPost]
        public virtual async Task<IPagedList<WorkAreaItemResponse>> PageAsync(PageWorkAreaRequest request, CancellationToken cancellationToken = default)
        {
            // OrderBuilder applies the request's sorting, and the paging helper maps WorkArea rows
            // to WorkAreaItemResponse.
            return await _repository.AsQueryable().OrderBuilder(request).ToPagedListAsync<WorkArea, WorkAreaItemResponse>(request, cancellationToken);
        }

        /// <summary>
        /// 获取作业面管理列表
        /// </summary>
        /// <param name="request">请求参数</param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        [DisplayName("获取作业面管理列表")]
        [ApiDescriptionSettings(Name = "list"), HttpPost]
        public virtual async Task<IEnumerable<WorkAreaItemResponse>> GetListAsync(ListWorkAreaRequest request, CancellationToken cancellationToken = default)
        {
            // Returns all areas, most recently modified first.
            return await _repository.AsQueryable().OrderByDescending(x => x.ModifyTime).Select<WorkAreaItemResponse>().ToListAsync(cancellationToken);
        }

        /// <summary>
        /// 获取单条作业面管理对象实例
        /// </summary>
        /// <param name="request">请求参数</param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        [DisplayName("获取单条作业面管理对象实例")]
        [ApiDescriptionSettings(Name = "Get"), HttpGet]
        public virtual async Task<WorkAreaResponse> GetAsync([FromQuery] KeyWorkAreaRequest request, CancellationToken cancellationToken = default)
        {
            if (request == null)
            {
                throw Oops.Oh(ErrorCode.D1000);
            }
            // FirstAsync yields null when no row has the id rather than throwing.
            return await _repository.AsQueryable().Where(x => x.Id == request.Id).Select<WorkAreaResponse>().FirstAsync(cancellationToken);
        }

        /// <summary>
        /// 设置作业面管理
        /// </summary>
        /// <param name="request">请求参数</param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        [DisplayName("设置作业面管理")]
        [NonAction]
        public virtual async Task<bool> SetAsync(SetWorkAreaRequest request, CancellationToken cancellationToken = default)
        {
            if (request == null) throw Oops.Oh(ErrorCode.D1000);
            // Updates only when a positive Id names an existing row; any other request, including
            // an unknown positive Id, is inserted. The insert path returns Item1, the geofence
            // refresh result, not the new id.
            if (request.Id > 0 && await _repository.IsAnyAsync(x => x.Id == request.Id, cancellationToken)) return await UpdateAsync(request, cancellationToken);
            return (await AddAsync(request, cancellationToken)).Item1;
        }

        /// <summary>
        /// 同步作业面管理
        /// </summary>
        /// <param name="request">请求参数</param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        [DisplayName("同步作业面管理")]
        [NonAction]
        public virtual async Task<bool> SyncAsync(SyncRequest<SetWorkAreaRequest> request, CancellationToken cancellationToken = default)
        {
            // Starts as a failure, so any case not handled below ends with a failed, unpublished
            // result.
            var result = SyncResult.Fail(request.TableName, request.Id, request.BusinessId);
            // A delete request needs a positive BusinessId. Otherwise it is left as failed, as is
            // a request with no data.
            if (request.IsDeleted && request.BusinessId > 0)
            {
                // DeleteAsync throws when the row is missing, so that case leaves by exception
                // rather than as a failed result.
                result = await DeleteAsync(new KeyWorkAreaRequest { Id = request.BusinessId }, cancellationToken)
                    ? SyncResult.Success(request.TableName, request.Id, request.BusinessId)
                    : SyncResult.Fail(request.TableName, request.Id, request.BusinessId);
            }
            else if (!request.IsDeleted && request.Data.HasVal())
            {
                // A positive BusinessId overrides the payload's Id, so the row BusinessId names is
                // the one looked up and updated.
                if (request.BusinessId > 0) request.Data.Id = request.BusinessId;
                if (request.Data.Id > 0 && await _repository.IsAnyAsync(x => x.Id == request.Data.Id, cancellationToken))
                {
                    request.BusinessId = request.Data.Id;
                    result = await UpdateAsync(request.Data, cancellationToken) ? SyncResult.Success(request.TableName, request.Id, request.BusinessId) : SyncResult.Fail(request.TableName, request.Id, request.BusinessId);
                }
                else
                {
                    var (isOk, id) = await AddAsync(request.Data, cancellationToken);
                    // On a successful insert BusinessId becomes the new id, so the published
                    // result carries it.
                    if (isOk) request.BusinessId = id;
                    result = isOk ? SyncResult.Success(request.TableName, request.Id, request.BusinessId) : SyncResult.Fail(request.TableName, request.Id, request.BusinessId);
                }
            }
            // Only a success is published, and only when a ResultEventId is given. A failed sync,
            // or a success without an event id, returns false.
            if (result?.SyncStatus == SyncStatus.Success && !string.IsNullOrWhiteSpace(request.ResultEventId))
            {
                await MessageCenter.PublishSyncResultAsync(request.ResultEventId, result, cancellationToken);
                return true;
            }
            return false;
        }

        /// <summary>
        /// 删除作业面管理
        /// </summary>
        /// <param name="request">请求参数</param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        [DisplayName("删除作业面管理")]
        [ApiDescriptionSettings(Name = "Delete"), HttpDelete]
        public virtual async Task<bool> DeleteAsync([FromQuery] KeyWorkAreaRequest request, CancellationToken cancellationToken = default)
        {
            if (request == null) throw Oops.Oh(ErrorCode.D1000);
            // Unlike SetDeleteAsync, a missing row here is a not-found error (D5000), and no
            // hauling-log check is made before deleting.
            var entity = await _repository.AsQueryable().FirstAsync(x => x.Id == request.Id, cancellationToken);
            if (!entity.HasVal())
            {
                throw Oops.Oh(ErrorCode.D5000);
            }
            // The fake-delete row count decides the outcome handed to RefreshGeoFenceAsync for the
            // area's project.
            return await RefreshGeoFenceAsync(entity.ProjectId, await _repository.FakeDeleteAsync(entity, cancellationToken) > 0, cancellationToken); //假删除
        }
        private async Task<(bool, long)> AddAsync(SetWorkAreaRequest request, CancellationToken cancellationToken = default)
        {
            if (request == null)
            {
                throw Oops.Oh(ErrorCode.D1000);
            }
            // CheckGeoFenceAsync runs before mapping, so any exception it raises stops the insert.
            await CheckGeoFenceAsync(request, cancellationToken);
            var model = request.Adapt<WorkArea>();
            bool result = false;
            if (model.HasVal())
            {
                // Success also needs a positive Id on the model after the insert.
                if (await _repository.InsertAsync(model, cancellationToken))
                {
                    result = model.Id > 0;
                }
            }
            // Item1 is RefreshGeoFenceAsync's answer for the insert outcome; Item2 is the new id,
            // or 0 when the insert failed.
            return (await RefreshGeoFenceAsync(model.ProjectId, result, cancellationToken), result ? model.Id : 0);
        }

        private async Task<bool> UpdateAsync(SetWorkAreaRequest request, CancellationToken cancellationToken = default)
        {
            if (request == null)
            {
                throw Oops.Oh(ErrorCode.D1000);
            }
            // The same CheckGeoFenceAsync gate as AddAsync runs before anything is written.
            await CheckGeoFenceAsync(request, cancellationToken);
            var model = request.Adapt<WorkArea>();
            bool result = false;
            if (model.HasVal())
            {
                // IgnoreColumns(true, ...) skips null-valued properties, so fields the request
                // leaves null keep their stored values; the row is matched by primary key.
                result = await _repository.AsUpdateable(model).IgnoreColumns(true, false, false).ExecuteCommandAsync(cancellationToken) > 0;
            }
            return await RefreshGeoFenceAsync(model.ProjectId, result, cancellationToken);
        }

        #endregion

        #region 后台任务
        /// <summary>
        /// 作业面统计详细信息导出
        /// </summary>
        /// <param name="id"></param>
        /// <param name="cancellationToken"></param>
        /// <returns></returns>
        [DisplayName("作业面统计详细信息导出")]
        [ApiDescriptionSettings(Name = "SyncGeoFence"), HttpPost]
        [ApiExplorerSettings(IgnoreApi = true)]
        public async Task<bool> SyncGeoFenceAsync([FromQuery] long id, CancellationToken cancellationToken = default)
        {
            // Loads the area with its category rows; a missing area counts as nothing to sync and
            // returns true.
            var model = await _repository.AsQueryable().Includes(it => it.Categorys).Where(it => it.Id == id).FirstAsync(cancellationToken);
            if (model == null) return true;
            // The fence category comes from the first category row, with Disabled as the fallback
            // when there are none.
            WorkAreaCategory category = WorkAreaCategory.Disabled;
            if (model.Categorys.HasVal())
                category = model.Categorys.First().Category;
            var client = _provider.GetRequiredService<IGps51Client>();
            bool result = false;
            // A positive OutId marks a fence already created remotely, so it is edited in place
            // with the current name, category and polygon.
            if (model.OutId > 0)
            {
                //存在 OutId 说明已经创建了围栏，那么需要更新围栏信息
                var editRequest = new EditGeoFenceRequest()
                {
                    Id = model.OutId,
                    Name = model.Name,
                    CategoryId = GetCategoryId(category),
                    Type = Earthwork.Gps51.GeometryType.Polygon,
                    UseAs = GeoFenceUsage.NoAction,
                    TriggerEvent = Earthwork.Gps51.TriggerEvent.Inside
                };
                editRequest.SetPoints(model.FenceArea);
                var update = await client.EditAsync(editRequest, cancellationToken).ConfigureAwait(false);
                result = update.IsSuccessful;
            }
            else
            {
                //不存在 OutId 说明未创建过围栏
                var addRequest = new AddGeoFenceRequest()
                {
                    Name = model.Name,
                    CategoryId = GetCategoryId(category),
                    Type = Earthwork.Gps51.GeometryType.Polygon,
                    UseAs = GeoFenceUsage.NoAction,
                    TriggerEvent = Earthwork.Gps51.TriggerEvent.Inside
                };
                addRequest.SetPoints(model.FenceArea);
                var add = await client.AddAsync(addRequest, cancellationToken).ConfigureAwait(false);
                // A new fence counts only when the service returns a record with a positive id.
                // That id is saved as OutId through IWorkAreaClient resolved from the provider, so
                // later syncs take the edit branch; any other outcome returns false and leaves
                // OutId as it was.
                if (add.IsSuccessful && add.Record != null && add.Record.Id > 0)
                {
                    result = await _provider.GetRequiredService<IWorkAreaClient>().UpdateOutIdAsync(new KeyValue<long, int> { Key = model.Id, Value = add.Record.Id }, cancellationToken).ConfigureAwait(false);
                }
            }
            return result;

        }

        [DisplayName("更新工作区域的外部关联ID（OutId）")]
        [ApiDescriptionSettings(Name = "UpdateOutId"), HttpPost]
        [ApiExplorerSettings(IgnoreApi = true)]
        public virtual Task<bool> UpdateOutIdAsync(KeyValue<long, int> item, CancellationToken cancellationToken = default)
        {
            // In SqlSugar, the == inside SetColumns assigns. This sets OutId to item.Value on the
            // row whose Id is item.Key, and the result tells whether any row changed.
            return _repository.AsUpdateable().SetColumns(it => it.OutId == item.Value).Where(it=>it.Id==item.Key).ExecuteCommandHasChangeAsync(cancellationToken);
        }

        #endregion
    }
}
