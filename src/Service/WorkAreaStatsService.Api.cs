/*
 * Serves create, read, update, delete and sync endpoints for per-area statistics rows stored
 * through a SqlSugar repository. SetAsync and SyncAsync choose between update and insert by
 * checking whether a positive Id already exists. Both then hand off to the private AddAsync and
 * UpdateAsync helpers, which map the request onto the entity with Mapster. SyncAsync also handles
 * delete messages. It publishes its outcome through the message center only when the write
 * succeeded and a result event id was given.
 */
using System.ComponentModel;
using Mapster;
using Microsoft.AspNetCore.Mvc;
using Furion.DynamicApiController;
using Furion.DependencyInjection;
using Furion.FriendlyException;
using SqlSugar;
using RenneVik.CAP;
using RenneVik.Enums;
using RenneVik.Earthwork.DataEntity;
using RenneVik.Earthwork.Request;
using RenneVik.Earthwork.Response;
using RenneVik.DataAccess.SqlSugar;
using RenneVik.Request;

namespace RenneVik.Earthwork.Service;

[Description("区域统计服务类")]
[DisplayName("区域统计服务类")]
[ApiDescriptionSettings("Earthwork", Module = "earthwork")]
public partial class WorkAreaStatsService : BaseService, IDynamicApiController, IWorkAreaStatsService, Client.IWorkAreaStatsClient, ITransient
{
    /// <summary>
    /// Other methods of this partial class resolve extra repositories from this provider at call
    /// time.
    /// </summary>
    private readonly IServiceProvider _provider;
    private readonly ISqlSugarRepository<WorkAreaStats> _repository;
    /// <summary>
    /// Only GetWorkAreaStatAsync reads this repository, to find which categories a work area has.
    /// </summary>
    private readonly ISqlSugarRepository<DataEntity.WorkAreaCategory> _categoryRepository;
    public WorkAreaStatsService(IServiceProvider provider, ISqlSugarRepository<WorkAreaStats> repository, ISqlSugarRepository<DataEntity.WorkAreaCategory> categoryRepository) : base(provider)
    {
        _provider = provider;
        _repository = repository;
        _categoryRepository = categoryRepository;
    }

    [DisplayName("获取区域统计分页列表")]
    [ApiDescriptionSettings(Name = "page")]
    [HttpPost]
    public async virtual Task<IPagedList<WorkAreaStatsItemResponse>> PageAsync(PageWorkAreaStatsRequest request, CancellationToken cancellationToken = default)
    {
        // ToPagedListAsync takes its paging values from the same request and maps each ordered row
        // to an item response.
        return await _repository.AsQueryable().OrderBuilder(request, "", "Id", true).ToPagedListAsync<WorkAreaStats, WorkAreaStatsItemResponse>(request, cancellationToken);
    }

    [DisplayName("获取区域统计列表")]
    [ApiDescriptionSettings(Name = "list")]
    [HttpPost]
    public async virtual Task<IEnumerable<WorkAreaStatsItemResponse>> GetListAsync(ListWorkAreaStatsRequest request, CancellationToken cancellationToken = default)
    {
        return await _repository.AsQueryable().Select<WorkAreaStatsItemResponse>().ToListAsync(cancellationToken);
    }

    [DisplayName("获取单条区域统计对象实例")]
    [ApiDescriptionSettings(Name = "Get")]
    [HttpGet]
    public virtual Task<WorkAreaStatsResponse> GetAsync([FromQuery] KeyWorkAreaStatsRequest request, CancellationToken cancellationToken = default)
    {
        if (request == null) throw Oops.Oh(ErrorCode.D1400);
        // The projection into the response type happens inside the query, so the entity is never
        // materialised here.
        return _repository.AsQueryable().Where(x => x.Id == request.Id).Select<WorkAreaStatsResponse>().FirstAsync(cancellationToken);
    }

    [DisplayName("设置区域统计")]
    [ApiDescriptionSettings(Name = "Set")]
    [HttpPost]
    public virtual async Task<bool> SetAsync(SetWorkAreaStatsRequest request, CancellationToken cancellationToken = default)
    {
        if (request == null) throw Oops.Oh(ErrorCode.D1400);

        bool result = false;
        // An Id of zero or less skips the existence query and goes straight to insert. A positive
        // Id that is not in the table, for example 15, also goes to insert.
        bool isExisted = request.Id > 0 && (await _repository.IsAnyAsync(x => x.Id == request.Id, cancellationToken));
        if (isExisted) result = await UpdateAsync(request, cancellationToken);
        else (result, _) = await AddAsync(request, cancellationToken);

        return result;
    }

    [NonAction]
    [DisplayName("同步区域统计")]
    public virtual async Task<bool> SyncAsync(SyncRequest<SetWorkAreaStatsRequest> request, CancellationToken cancellationToken = default)
    {
        // The result starts as Fail. A delete message with BusinessId 0, or a non-delete message
        // without data, falls through to the final return false and publishes nothing.
        var result = SyncResult.Fail(request.TableName, request.Id, request.BusinessId);
        if (request.IsDeleted && request.BusinessId > 0)
        {
            result = await _repository.DeleteAsync(x => x.Id == request.BusinessId, cancellationToken) ? SyncResult.Success(request.TableName, request.Id, request.BusinessId) : SyncResult.Fail(request.TableName, request.Id, request.BusinessId);
        }
        else if (!request.IsDeleted && request.Data.HasVal())
        {
            // A positive BusinessId overrides whatever Id the payload carries, so the sync targets
            // the row already linked to this message.
            if (request.BusinessId > 0) request.Data.Id = request.BusinessId;

            bool isExisted = request.Data.Id > 0 && (await _repository.IsAnyAsync(x => x.Id == request.Data.Id, cancellationToken));
            if (isExisted)
            {
                // BusinessId is set to the Id actually updated so the published result names that
                // row.
                request.BusinessId = request.Data.Id;
                result = await UpdateAsync(request.Data, cancellationToken) ? SyncResult.Success(request.TableName, request.Id, request.BusinessId) : SyncResult.Fail(request.TableName, request.Id, request.BusinessId);
            }
            else
            {
                var (isAdded, id) = await AddAsync(request.Data, cancellationToken);
                // On insert, the generated id becomes BusinessId so the callback can link the
                // sender's record to the new row.
                if (isAdded) request.BusinessId = id;
                result = isAdded ? SyncResult.Success(request.TableName, request.Id, request.BusinessId) : SyncResult.Fail(request.TableName, request.Id, request.BusinessId);
            }
        }

        // True comes back only when the write succeeded and there is a non-blank ResultEventId to
        // publish to. A successful write without an event id still returns false.
        if (result != null && result.SyncStatus == Enums.SyncStatus.Success && !string.IsNullOrWhiteSpace(request.ResultEventId))
        {
            // 发布回调事件
            await MessageCenter.PublishSyncResultAsync(request.ResultEventId, result, cancellationToken);
            return true;
        }
        return false;
    }

    [DisplayName("删除区域统计")]
    [ApiDescriptionSettings(Name = "Delete")]
    [HttpDelete]
    public virtual async Task<bool> DeleteAsync([FromQuery] KeyWorkAreaStatsRequest request, CancellationToken cancellationToken = default)
    {
        if (request == null) throw Oops.Oh(ErrorCode.D1400);

        // Existence is checked before the delete.
        bool isExisted = await _repository.IsAnyAsync(x => x.Id == request.Id, cancellationToken);
        // A missing row is reported as an error, not as false; a sync delete goes to the
        // repository, so an absent row fails instead.
        if (!isExisted) throw Oops.Oh(ErrorCode.D2024);

        return await _repository.DeleteAsync(x => x.Id == request.Id, cancellationToken);
    }

    /// <summary>
    /// Returns a success flag and the new id; the id is 0 whenever the insert is not counted as
    /// successful.
    /// </summary>
    private async Task<(bool, long)> AddAsync(SetWorkAreaStatsRequest request, CancellationToken cancellationToken = default)
    {
        if (request == null) throw Oops.Oh(ErrorCode.D1400);

        var entity = request.Adapt<WorkAreaStats>();
        bool result = false;
        // Success needs two things: the insert must report true and the entity must then hold a
        // positive Id.
        if (entity.HasVal() && await _repository.InsertAsync(entity, cancellationToken))
            result = entity.Id > 0;
        return (result, result ? entity.Id : 0);
    }

    private async Task<bool> UpdateAsync(SetWorkAreaStatsRequest request, CancellationToken cancellationToken = default)
    {
        if (request == null) throw Oops.Oh(ErrorCode.D1400);

        var entity = request.Adapt<WorkAreaStats>();
        bool result = false;
        // IgnoreColumns(true, false) skips null columns, so fields left null in the request keep
        // their stored values. A result of true means at least one row was affected.
        if (entity.HasVal()) result = await _repository.AsUpdateable(entity).IgnoreColumns(true, false).ExecuteCommandAsync(cancellationToken) > 0;
        return result;
    }
}
