/*
 * Exposes the CRUD endpoints for hauling logs over the shared `_repository`, plus a non-HTTP
 * handler for incoming sync messages. `SetAsync` and `SyncAsync` both decide between update and
 * insert by first checking that a positive id already exists; otherwise they fall through to an
 * insert. Both delegate the write to the private `AddAsync` and `UpdateAsync`, which map the
 * request onto a `HaulingLog` with Mapster and report success as a bool. `SyncAsync` also handles
 * deletes and publishes a result event through `MessageCenter`, but only after a successful write.
 */
using Furion;
using Furion.Extensions;
using Furion.FriendlyException;
using Mapster;
using Microsoft.AspNetCore.Mvc;
using NetTopologySuite.Geometries;
using NStandard;
using SqlSugar;
using System.ComponentModel;
using System.Threading.Channels;
using RenneVik.CAP;
using RenneVik.Earthwork.DataEntity;
using RenneVik.Earthwork.Request;
using RenneVik.Earthwork.Response;
using RenneVik.Enums;
using RenneVik.Request;

namespace RenneVik.Earthwork.Service
{
	/// <summary>
	/// 土方运输日志服务实现类
	/// </summary>
	public partial class HaulingLogService
	{
		/// <summary>
		/// 分页获取土方运输日志列表
		/// </summary>
		/// <param name="request"></param>
		/// <param name="cancellationToken"></param>
		/// <returns></returns>
		[DisplayName("获取土方运输日志分页列表")]
		[ApiDescriptionSettings(Name = "page")]
		[HttpPost]
		public virtual async Task<IPagedList<HaulingLogItemResponse>> PageAsync(PageHaulingLogRequest request, CancellationToken cancellationToken = default)
		{
			// Applies the request's ordering, then pages the query and projects each row to
			// `HaulingLogItemResponse`.
			return await _repository.AsQueryable()
				.OrderBuilder(request)
				.ToPagedListAsync<HaulingLog, HaulingLogItemResponse>(request, cancellationToken).ConfigureAwait(false);
		}

		/// <summary>
		/// 获取土方运输日志列表
		/// </summary>
		/// <param name="request"></param>
		/// <param name="cancellationToken"></param>
		/// <returns></returns>
		[DisplayName("获取土方运输日志列表")]
		[ApiDescriptionSettings(Name = "list")]
		[HttpPost]
		public virtual async Task<IEnumerable<HaulingLogItemResponse>> GetListAsync(ListHaulingLogRequest request, CancellationToken cancellationToken = default)
		{
			return await _repository.AsQueryable()
				.OrderByDescending(x => x.CreateTime)
				.Select<HaulingLogItemResponse>()
				.ToListAsync(cancellationToken).ConfigureAwait(false);
		}

		/// <summary>
		/// 设置土方运输日志
		/// </summary>
		/// <param name="request"></param>
		/// <param name="cancellationToken"></param>
		/// <returns></returns>
		[ApiDescriptionSettings(Name = "Set")]
		[HttpPost]
		[DisplayName("设置土方运输日志")]
		public virtual async Task<bool> SetAsync(SetHaulingLogRequest request, CancellationToken cancellationToken = default)
		{
			if (request == null)
			{
				throw Oops.Oh(ErrorCode.Error);
			}
			var result = false;
			// Only a positive id is looked up; an id of 0 or less skips the check and always goes
			// to `AddAsync`, and so does a positive id with no matching row.
			if (request.Id > 0)
			{
				result = await _repository.IsAnyAsync(x => x.Id == request.Id, cancellationToken).ConfigureAwait(false);
			}
			if (result)
			{
				result = await UpdateAsync(request, cancellationToken);
			}
			else
			{
				(result, _) = await AddAsync(request, cancellationToken);
			}
			return result;
		}

		/// <summary>
		/// 同步土方运输日志
		/// </summary>
		/// <param name="request"></param>
		/// <param name="cancellationToken"></param>
		/// <returns></returns>
		[DisplayName("同步土方运输日志")]
		[NonAction]
		public virtual async Task<bool> SyncAsync(SyncRequest<SetHaulingLogRequest> request, CancellationToken cancellationToken = default)
		{
			// Starts as a failure, so a delete without a positive `BusinessId`, or a non-delete
			// with no `Data`, ends as a failure and returns false.
			SyncResult? result = SyncResult.Fail(request.TableName, request.Id, request.BusinessId);
			if (request.IsDeleted && request.BusinessId > 0)
			{
				result = await _repository.DeleteAsync(x => x.Id == request.BusinessId, cancellationToken).ConfigureAwait(false)
					? SyncResult.Success(request.TableName, request.Id, request.BusinessId) : SyncResult.Fail(request.TableName, request.Id, request.BusinessId);
			}
			else if (!request.IsDeleted && request.Data.HasVal())
			{
				if (request.BusinessId > 0)
				{
					// A known `BusinessId` overrides whatever id the payload carries, so the sync
					// targets the record already linked to this message.
					request.Data.Id = request.BusinessId;
				}
				bool isExisted = request.Data.Id > 0;
				if (isExisted)
				{
					isExisted = await _repository.IsAnyAsync(x => x.Id == request.Data.Id, cancellationToken);
				}
				if (isExisted)
				{
					// Copies the confirmed id back so the published result names the record that
					// was updated.
					request.BusinessId = request.Data.Id;
					result = await UpdateAsync(request.Data, cancellationToken).ConfigureAwait(false)
						? SyncResult.Success(request.TableName, request.Id, request.BusinessId) : SyncResult.Fail(request.TableName, request.Id, request.BusinessId);
				}
				else
				{
					var (isAdded, id) = await AddAsync(request.Data, cancellationToken);
					if (isAdded)
					{
						// The new record's id is written into `BusinessId` only on success, so the
						// published result carries the created id.
						request.BusinessId = id;
					}
					result = isAdded ? SyncResult.Success(request.TableName, request.Id, request.BusinessId) : SyncResult.Fail(request.TableName, request.Id, request.BusinessId);
				}
			}
			// Returns true only when the write succeeded and an event id is present; a successful
			// write without a `ResultEventId` still returns false and publishes nothing.
			if (result?.SyncStatus == SyncStatus.Success && !string.IsNullOrWhiteSpace(request.ResultEventId))
			{
				await MessageCenter.PublishSyncResultAsync(request.ResultEventId, result, cancellationToken);
				return true;
			}
			return false;
		}

		/// <summary>
		/// 获取单条土方运输日志对象实例
		/// </summary>
		/// <param name="request"></param>
		/// <param name="cancellationToken"></param>
		/// <returns></returns>
		/// <exception cref="Oops"></exception>
		[ApiDescriptionSettings(Name = "Get")]
		[HttpGet]
		[DisplayName("获取单条土方运输日志对象实例")]
		public virtual Task<HaulingLogResponse> GetAsync([FromQuery] KeyHaulingLogRequest request, CancellationToken cancellationToken = default)
		{
			if (request == null)
			{
				throw Oops.Oh(ErrorCode.Error);
			}
			// Matches by id and projects straight to `HaulingLogResponse` without loading the full
			// entity.
			return _repository.AsQueryable()
					.Where(x => x.Id == request.Id)
					.Select<HaulingLogResponse>()
					.FirstAsync(cancellationToken);
		}

		/// <summary>
		/// 删除土方运输日志
		/// </summary>
		/// <param name="request"></param>
		/// <param name="cancellationToken"></param>
		/// <returns></returns>
		[ApiDescriptionSettings(Name = "Delete")]
		[HttpDelete]
		[DisplayName("删除土方运输日志")]
		public virtual async Task<bool> DeleteAsync([FromQuery] KeyHaulingLogRequest request, CancellationToken cancellationToken = default)
		{
			if (request == null)
			{
				throw Oops.Oh(ErrorCode.Error);
			}
			// A missing record throws NotResult instead of returning false; SyncAsync deletes
			// through the repository, which answers false.
			if (!await _repository.IsAnyAsync(x => x.Id == request.Id, cancellationToken).ConfigureAwait(false))
			{
				throw Oops.Oh(ErrorCode.NotResult);
			}
			return await _repository.DeleteAsync(x => x.Id == request.Id, cancellationToken).ConfigureAwait(false);
		}

		/// <summary>
		/// Returns whether the insert succeeded together with the new id, or 0 when it did not.
		/// Success needs both the insert call to report true and `model.Id` to be positive
		/// afterwards.
		/// </summary>
		private async Task<(bool, long)> AddAsync(SetHaulingLogRequest request, CancellationToken cancellationToken = default)
		{
			if (request == null)
			{
				throw Oops.Oh(ErrorCode.Error);
			}
			var model = request.Adapt<HaulingLog>();
			var result = false;
			if (model.HasVal())
			{
				if (await _repository.InsertAsync(model, cancellationToken).ConfigureAwait(false))
				{
					result = model.Id > 0;
				}
			}
			return (result, result ? model.Id : 0);
		}

		private async Task<bool> UpdateAsync(SetHaulingLogRequest request, CancellationToken cancellationToken = default)
		{
			if (request == null)
			{
				throw Oops.Oh(ErrorCode.Error);
			}
			var model = request.Adapt<HaulingLog>();
			var result = false;
			if (model.HasVal())
			{
				// With the first flag set, SqlSugar leaves out every property that is null on the
				// mapped model, so a partial request only overwrites the fields it carries. The
				// row is matched by the model's primary key, and success means at least one
				// affected row.
				result = await _repository.AsUpdateable(model).IgnoreColumns(true, false, false)
					.ExecuteCommandAsync(cancellationToken).ConfigureAwait(false) > 0;
			}
			return result;
		}
	}
}
