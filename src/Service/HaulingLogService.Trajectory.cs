/*
 * Part of the hauling log service that lists, for one GPS device, the hauling records not yet
 * marked finished together with their time window. It also supplies a default NetTopologySuite
 * geometry factory.
 */
using NetTopologySuite;
using NetTopologySuite.Geometries;
using RenneVik.Earthwork.DataEntity;
using RenneVik.Earthwork.Response;

namespace RenneVik.Earthwork.Service
{
	/// <summary>
	/// 土方运输日志服务类：轨迹解析
	/// </summary>
	public partial class HaulingLogService
	{
		/// <summary>
		/// 找出设备所属土方车尚未解析轨迹的运输记录
		/// </summary>
		/// <param name="deviceId">GPS 设备号</param>
		/// <param name="cancellationToken"></param>
		private async Task<IEnumerable<AnalyzeHaulingLogResponse>> AnalyzeTrajectoryAsync(string deviceId, CancellationToken cancellationToken = default)
		{
			// The inner join keeps only records whose truck exists, and the device is matched by
			// the truck's GpsNo, so a device with no truck yields an empty list.
			return await _repository.AsQueryable()
				.InnerJoin<DumpTruck>((g, d) => d.Id == g.TruckId)
				.Where((g, d) => d.GpsNo == deviceId && g.IsFinish == false)
				.Select((g, d) => new AnalyzeHaulingLogResponse
				{
					Id = g.Id,
					GpsNo = d.GpsNo,
					UpInTime = g.UpInTime,
					DownOutTime = g.DownOutTime
				}).ToListAsync(cancellationToken).ConfigureAwait(false);
		}

		/// <summary>
		/// 创建几何图形工厂
		/// </summary>
		private static GeometryFactory CreateGeometryFactory() => NtsGeometryServices.Instance.CreateGeometryFactory();
	}
}
