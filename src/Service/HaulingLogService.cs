/*
 * Declares the hauling-log service and adds reporting and analysis endpoints that join hauling
 * logs with dump trucks and GPS track data. The paged queries filter by work area and by date. The
 * workflow page compares formatted day or month strings, while the trajectory page compares raw
 * time bounds. `AnalyzeHaulingAsync` loads a device's track points for a three-day window once,
 * then cuts them per trip into NetTopologySuite line strings. `AnalyzeOilManHourByTimeAsync` pulls
 * distance and fuel from the GPS51 client. Category edits and fuel updates refresh the work-area
 * statistics for the affected dates, and a failed refresh makes those calls return false or throw.
 */
using Furion.DependencyInjection;
using Furion.DynamicApiController;
using Furion.FriendlyException;
using Mapster;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using NStandard;
using SqlSugar;
using System.ComponentModel;
using RenneVik.Attributes;
using RenneVik.CAP;
using RenneVik.Caching;
using RenneVik.DataAccess.SqlSugar;
using RenneVik.Earthwork.Client;
using RenneVik.Earthwork.DataEntity;
using RenneVik.Earthwork.Gps51;
using RenneVik.Earthwork.Request;
using RenneVik.Earthwork.Response;
using RenneVik.Enums;
using RenneVik.Request;
using RenneVik.Service;

namespace RenneVik.Earthwork.Service
{
	/// <summary>
	/// 土方运输日志服务类
	/// </summary>
	[Description("土方运输日志服务类")]
	[DisplayName("土方运输日志服务类")]
	[ApiDescriptionSettings("Earthwork", Module = "earthwork")]
	public partial class HaulingLogService(IServiceProvider provider,
		ISqlSugarRepository<HaulingLog> repository,
		ISqlSugarRepository<VehicleTrackLog> vehicleTrackLogRepository,
		ICache cache) : BaseService(provider), IDynamicApiController, IHaulingLogService, IService, ITransient
	{
		/// <summary>
		/// The provider is kept so that `IWorkAreaStatsClient` and `IGps51Client` are resolved only
		/// inside the methods that use them.
		/// </summary>
		private readonly IServiceProvider _provider = provider;
		private readonly ISqlSugarRepository<HaulingLog> _repository = repository;
		private readonly ISqlSugarRepository<VehicleTrackLog> _vehicleTrackLogRepository = vehicleTrackLogRepository;
		private readonly ICache _cache = cache;

		/// <summary>
		/// 分页获取作业流水
		/// </summary>
		/// <param name="request"></param>
		/// <param name="cancellationToken"></param>
		[DisplayName("分页获取作业流水")]
		[ApiDescriptionSettings(Name = "WorkflowPage")]
		[HttpPost]
		public async Task<IPagedList<WorkflowResponse>> GetWorkflowPageAsync(DateFilterRequest request, CancellationToken cancellationToken = default)
		{
			// A request that is null or has a `WorkAreaId` of 0 or less gets this empty page with
			// a total of 0.
			PagedList<WorkflowResponse> res = new()
			{
				Items = [],
				Page = request.Page,
				PageSize = request.Size,
				Total = 0
			};
			if (request.HasVal() && request.WorkAreaId > 0)
			{
				// The date type selects the granularity. A day filter compares "yyyy-MM-dd"
				// strings, so a log matches only on the same calendar day as `MinDate`. Any other
				// type compares "yyyyMM" strings, so the whole month matches.
				var _format = request.Type == (int)DateFilterType.日期筛选 ? "yyyy-MM-dd" : "yyyyMM";
				if (!request.MinDate.HasValue)
				{
					// Without a `MinDate`, the filter falls back to the current day or month.
					request.MinDate = DateTime.Now;
				}
				RefAsync<int> total = 0;
				// A log matches when either its loading area or its unloading area is the work
				// area. The in and out times are taken from whichever side matches, and the
				// loading side wins when both match.
				res.Items = await _repository.AsQueryable()
					.InnerJoin<DumpTruck>((g, d) => d.Id == g.TruckId)
					.Where(g => g.UpAreaId == request.WorkAreaId || g.DownAreaId == request.WorkAreaId)
					.Where(g => g.UpInTime.ToString(_format) == request.MinDate.Value.ToString(_format) ||
					g.DownInTime.ToString(_format) == request.MinDate.Value.ToString(_format))
					.Select((g, d) => new WorkflowResponse
					{
						Id = g.Id,
						Number = d.Number,
						Volume = g.Volume,
						InTime = g.UpAreaId == request.WorkAreaId ? g.UpInTime : g.DownInTime,
						OutTime = g.UpAreaId == request.WorkAreaId ? g.UpOutTime : g.DownOutTime
					}).OrderBuilder(request).ToPageListAsync(request.Page, request.Size, total, cancellationToken).ConfigureAwait(false);
				// `ToPageListAsync` fills the `RefAsync` total with the unpaged match count.
				res.Total = total;
			}
			return res;
		}

		/// <summary>
		/// 分页获取作业轨迹
		/// </summary>
		/// <param name="request"></param>
		/// <param name="cancellationToken"></param>
		[DisplayName("分页获取作业轨迹")]
		[ApiDescriptionSettings(Name = "WorkTrajectoryPage")]
		[HttpPost]
		public async Task<IPagedList<WorkTrajectoryResponse>> GetWorkTrajectoryPageAsync(PageTrackFilterRequest request, CancellationToken cancellationToken = default)
		{
			RefAsync<int> total = 0;
			// Filters loosely rather than requiring full containment. A trip is kept when its
			// loading-in or unloading-out time is on or after `MinDate`, and either time is on or
			// before `MaxDate`.
			var _items = await _repository.AsQueryable()
				 .InnerJoin<DumpTruck>((g, d) => d.Id == g.TruckId)
				 .Where(g => g.UpAreaId == request.WorkAreaId || g.DownAreaId == request.WorkAreaId)
				 .Where((g, d) => g.UpInTime >= request.MinDate || g.DownOutTime >= request.MinDate)
				 .Where((g, d) => g.UpInTime <= request.MaxDate || g.DownOutTime <= request.MaxDate)
				 .Select((g, d) => new WorkTrajectoryResponse
				 {
					 Id = g.Id,
					 DeviceId = d.GpsNo,
					 Number = d.Number,
					 Volume = g.Volume,
					 Distance = g.Distance,
					 Totaloil = g.Totaloil,
					 Tracks = g.Tracks
				 }).OrderBuilder(request).ToPageListAsync(request.Page, request.Size, total, cancellationToken).ConfigureAwait(false);
			PagedList<WorkTrajectoryResponse> res = new()
			{
				Items = _items,
				Page = request.Page,
				PageSize = request.Size,
				Total = total
			};
			return res;
		}

		/// <summary>
		/// 修正运输记录的业务类型
		/// </summary>
		/// <param name="request"></param>
		/// <param name="cancellationToken"></param>
		[UnitOfWork]
		[DisplayName("修正运输记录的业务类型")]
		[ApiDescriptionSettings(Name = "SetCategory")]
		[HttpPost]
		public async Task<bool> SetCategoryAsync([FromBody] KeyValuePair<long, TransportCategory> request, CancellationToken cancellationToken = default)
		{
			// The id must be positive and the category must not be `UnKnown`; anything else throws
			// instead of returning false.
			if (!request.HasVal() || request.Key <= 0 || request.Value == TransportCategory.UnKnown)
			{
				throw Oops.Oh(ErrorCode.Error);
			}
			var _model = await _repository.GetByIdAsync(request.Key, cancellationToken).ConfigureAwait(false);
			if (!_model.HasVal())
			{
				return false;
			}
			// A record that is already confirmed with the same category returns true without a
			// write or a stats refresh. An unconfirmed record with the same category is still
			// written so that it becomes confirmed.
			if (_model.IsComfirm && _model.Category == request.Value)
			{
				return true;
			}
			_model.Category = request.Value;
			_model.IsComfirm = true;
			// Writes only the category and confirmation columns, leaving the rest of the row as
			// stored.
			var res = await _repository.AsUpdateable(_model)
				.UpdateColumns(it => new { it.Category, it.IsComfirm })
				.ExecuteCommandAsync(cancellationToken).ConfigureAwait(false) > 0;
			if (res)
			{
				// The stats for the loading day are recomputed, and the method's result becomes
				// the refresh outcome, so a successful update followed by a failed refresh returns
				// false.
				res = await _provider.GetRequiredService<IWorkAreaStatsClient>().RefreshAsync(_model.UpInTime.Date, cancellationToken).ConfigureAwait(false);
			}
			return res;
		}

		/// <summary>
		/// 修正运输记录的确认操作
		/// </summary>
		/// <param name="request"></param>
		/// <param name="cancellationToken"></param>
		[DisplayName("修正运输记录的确认操作")]
		[ApiDescriptionSettings(Name = "SetComfirm")]
		[HttpPost]
		public async Task<bool> SetComfirmAsync([FromBody] KeyValuePair<long, bool> request, CancellationToken cancellationToken = default)
		{
			if (!request.HasVal() || request.Key <= 0)
			{
				throw Oops.Oh(ErrorCode.Error);
			}
			var _model = await _repository.GetByIdAsync(request.Key, cancellationToken).ConfigureAwait(false);
			if (!_model.HasVal())
			{
				return false;
			}
			// A request that matches the stored flag returns true without writing.
			if (_model.IsComfirm == request.Value)
			{
				return true;
			}
			_model.IsComfirm = request.Value;
			return await _repository.AsUpdateable(_model)
				 .UpdateColumns(it => new { it.IsComfirm })
				 .ExecuteCommandHasChangeAsync(cancellationToken).ConfigureAwait(false);
		}

		/// <summary>
		/// 导出运输记录
		/// </summary>
		/// <param name="request"></param>
		/// <param name="cancellationToken"></param>
		[DisplayName("导出运输记录")]
		[ApiDescriptionSettings(Name = "ExportWorkTrajectory")]
		[HttpPost]
		public async Task<FileResult> ExportWorkTrajectoryPageAsync(PageTrackFilterRequest request, CancellationToken cancellationToken = default)
		{
			// Exports only the page selected by `Page` and `Size`, not every matching record, and
			// it passes a Mapster copy of the request.
			var _items = await GetWorkTrajectoryPageAsync(request.Adapt<PageTrackFilterRequest>(), cancellationToken).ConfigureAwait(false);
			//导出
			Dictionary<string, string> dictHead = new()
			{
				{ "项次",nameof(WorkTrajectoryResponse.Id)},
				{ "车牌号",nameof(WorkTrajectoryResponse.Number)},
				{ "工程量(方)",nameof(WorkTrajectoryResponse.Volume)},
				{ "运距(百米)",nameof(WorkTrajectoryResponse.Distance)},
				{ "油耗(升)",nameof(WorkTrajectoryResponse.Totaloil)},
				{ "运行轨迹",nameof(WorkTrajectoryResponse.Tracks)}
			};
			// Each header entry maps a column title to a `WorkTrajectoryResponse` property name,
			// which determines both which columns are exported and their order.
			var excel = await ExportExcel([.. _items.Items], dictHead, cancellationToken).ConfigureAwait(false);
			return new FileContentResult(excel, "application/octet-stream")
			{
				FileDownloadName = $"{DateTime.Now:yyyyMMddHHmmss}.xlsx"
			};
		}

		/// <summary>
		/// 解析土方运输日志记录
		/// </summary>
		/// <param name="deviceId"></param>
		/// <param name="cancellationToken"></param>
		[DisplayName("解析土方运输日志记录")]
		[NonAction]
		public async Task<IEnumerable<AnalyzeHaulingLogResponse>> AnalyzeHaulingAsync(string deviceId, CancellationToken cancellationToken = default)
		{
			// This is the start of today, used as the centre of the preload window.
			var _now = DateTime.Now.Date;
			//预加载解析记录数据，减少IO
			long? _minTime = null, _maxTime = null;
			// The window runs from 5 minutes before yesterday's start to 5 minutes after
			// tomorrow's 23:59:59, in Unix milliseconds. The loop takes the smallest start and the
			// largest end, which come from the first and last day.
			foreach (var _item in new DateTime[] { _now.AddDays(-1), _now, _now.AddDays(1) })
			{
				var _min = new DateTime(_item.Year, _item.Month, _item.Day) - TimeSpan.FromMinutes(5);
				if (!_minTime.HasValue || _min.ToUnixTimeMilliseconds() < _minTime.Value)
				{
					_minTime = _min.ToUnixTimeMilliseconds();
				}
				var _max = new DateTime(_item.Year, _item.Month, _item.Day) + new TimeSpan(0, 23, 59, 59) + TimeSpan.FromMinutes(5);
				if (!_maxTime.HasValue || _max.ToUnixTimeMilliseconds() > _maxTime.Value)
				{
					_maxTime = _max.ToUnixTimeMilliseconds();
				}
			}
			// A single query loads every track point for the device in that window, ordered by
			// time, so each line string built below follows the driving order.
			var _logs = await _vehicleTrackLogRepository.AsQueryable()
					.Where(g => g.DeviceId == deviceId)
					.Where(g => g.UpdateTime >= _minTime!.Value)
					.Where(g => g.UpdateTime <= _maxTime!.Value)
					.OrderBy(g => g.UpdateTime)
					.ToListAsync(cancellationToken).ConfigureAwait(false);
			//找出需要数据
			var analyzeTrajectory = await AnalyzeTrajectoryAsync(deviceId, cancellationToken).ConfigureAwait(false);
			//解析轨迹
			var factory = CreateGeometryFactory();
			// For each analysed trip, keeps the points between loading-in and unloading-out. Trips
			// with fewer than two points get no line string and are not updated.
			var result = analyzeTrajectory.Select(item => new
			{
				item,
				trackPoints = _logs
					.Where(g => g.UpdateTime >= item.UpInTime.ToUnixTimeMilliseconds() && g.UpdateTime <= item.DownOutTime.ToUnixTimeMilliseconds())
					.Select(g => new NetTopologySuite.Geometries.Coordinate(g.Callon, g.Callat)).ToList()
			}).Where(x => x.trackPoints.Count >= 2).Select(x => new HaulingLog
			{
				Id = x.item.Id,
				IsFinish = true,
				Tracks = factory!.CreateLineString([.. x.trackPoints])
			}).ToList();
			//处理运输轨迹记录
			if (result.Count > 0)
			{
				// Updates are matched by id and touch only `IsFinish` and `Tracks`.
				await _repository.AsUpdateable(result).UpdateColumns(it => new
				{
					it.IsFinish,
					it.Tracks
				}).ExecuteCommandAsync(cancellationToken).ConfigureAwait(false);
			}
			// Returns every analysed trip, including those left without a track update.
			return analyzeTrajectory;
		}

		/// <summary>
		/// 解析土方运输的运距/油耗
		/// </summary>
		/// <param name="request"></param>
		/// <param name="cancellationToken"></param>
		[DisplayName("解析土方运输的运距/油耗")]
		[NonAction]
		public async Task AnalyzeOilManHourByTimeAsync(AnalyzeHaulingLogResponse request, CancellationToken cancellationToken = default)
		{
			// Queries the GPS device for the trip's span, from loading-in to unloading-out.
			var _report = await _provider.GetRequiredService<IGps51Client>().QueryReportOilManHourByTime(new()
			{
				DeviceIds = [request.GpsNo],
				BeginDate = request.UpInTime,
				EndDate = request.DownOutTime
			}, cancellationToken).ConfigureAwait(false);
			// Returns silently, with no update and no exception, if the report or its records are
			// missing or any record lacks a summary.
			if (!_report.HasVal() || !_report.Records.HasVal() || _report.Records.Any(g => !g.Summary.HasVal()))
			{
				return;
			}
			// Only the first record's summary is used; its distance and fuel totals are converted
			// to decimal.
			Summary _summary = _report.Records.FirstOrDefault()!.Summary;
			// The entity carries only the id and the two totals, and `UpdateColumns` limits the
			// write to those columns.
			var _updater = _repository.AsUpdateable(new HaulingLog
			{
				Id = request.Id,
				Distance = (decimal)_summary.TotalDistance,
				Totaloil = (decimal)_summary.TotalOil
			});
			var res = await _updater.UpdateColumns(it => new { it.Distance, it.Totaloil })
						.ExecuteCommandHasChangeAsync(cancellationToken).ConfigureAwait(false);
			if (res)
			{
				//刷新工地该日期的统计数据
				var _client = _provider.GetRequiredService<IWorkAreaStatsClient>();
				// A trip that crosses midnight refreshes both dates, while a same-day trip
				// refreshes once because of `Distinct`. `res` keeps only the last outcome, so a
				// failed first refresh followed by a successful second one counts as success.
				foreach (var _dt in new DateTime[] { request.UpInTime.Date, request.DownOutTime.Date }.Distinct())
				{
					res = await _client.RefreshAsync(_dt, cancellationToken).ConfigureAwait(false);
				}
			}
			// Throws when no row changed or the last refresh failed, so the caller sees the
			// failure as an exception rather than a return value.
			if (!res)
			{
				throw Oops.Oh("设置土方运输的运距/油耗");
			}
		}
	}
}
