/*
 * Stores and serves the links between a work area id and business category enum values, and reads
 * and writes them all through one SqlSugar repository. HTTP actions page, list, fetch and delete
 * rows, while the NonAction methods are for other services: a bulk replace of one work area's
 * categories, an upsert, and a sync handler. The upsert and the sync handler both check whether a
 * row with the given Id exists, then call the private AddAsync or UpdateAsync. The sync handler
 * publishes its result through MessageCenter only when the write succeeded.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using WorkAreaCategory = RenneVik.Earthwork.DataEntity.WorkAreaCategory;

namespace RenneVik.Earthwork.Service;

/// <summary>
/// 作业面关联业务类型服务类
/// </summary>
[Description("作业面关联业务类型服务类")]
[DisplayName("作业面关联业务类型服务类")]
[ApiDescriptionSettings("Earthwork", Module = "earthwork")]
public class WorkAreaCategoryService : BaseService, IWorkAreaCategoryService
{
    private readonly IServiceProvider _provider;
    /// <summary>
    /// Every read, insert, update and delete of WorkAreaCategory rows in this class goes through
    /// this repository.
    /// </summary>
    private readonly ISqlSugarRepository<WorkAreaCategory> _repository;

    /// <summary>
    /// 设置作业面关联业务类型
    ///</summary>
    /// <param name="wAId">作业面Id</param>
    /// <param name="categories">关联业务分类标识</param>
    /// <param name="cancellationToken">取消任务标识</param>
    /// <returns></returns>
    [DisplayName("新增作业面关联业务类型信息")]
    [NonAction]
    public async Task<bool> SetAsync(long wAId, IEnumerable<RenneVik.Enums.WorkAreaCategory> categories, CancellationToken cancellationToken = default)
    {
        // A non-positive work area id changes nothing and still reports success.
        if (wAId <= 0) return true;
        if(await _repository.IsAnyAsync(g => g.WAId == wAId, cancellationToken))
        {
            // Existing rows are removed first, so the call replaces the work area's whole category
            // set rather than merging into it.
            await _repository.DeleteAsync(g => g.WAId == wAId, cancellationToken);
        }
        // Empty categories leave the work area with no rows after the delete above, so this clears
        // its set and returns true.
        if (!categories.HasVal()) return true;
        // Makes one row per category, with no de-duplication; for example wAId 7 with categories
        // [A, B] inserts (7, A) and (7, B).
        return await _repository.InsertRangeAsync(categories.Select(g => new WorkAreaCategory
        {
            WAId = wAId,
            Category = g
        }).ToArray(), cancellationToken);
    }

    /// <summary>
    /// 构造函数
    ///</summary>
    public WorkAreaCategoryService(
        IServiceProvider provider,
        ISqlSugarRepository<WorkAreaCategory> repository) : base(provider)
    {
        _provider = provider;
        _repository = repository;
    }

    /// <summary>
    /// 获取作业面关联业务类型分页列表
    ///</summary>
    /// <param name="request">请求实体</param>
    /// <param name="cancellationToken">取消任务标识</param>
    /// <returns></returns>
    [DisplayName("获取作业面关联业务类型分页列表")]
    [ApiDescriptionSettings(Name = "page")]
    [HttpPost]
    public virtual async Task<IPagedList<WorkAreaCategoryItemResponse>> PageAsync(PageWorkAreaCategoryRequest request, CancellationToken cancellationToken = default)
    {
        // The request sets the ordering first, then ToPagedListAsync pages it and maps each entity
        // to WorkAreaCategoryItemResponse.
        return await _repository.AsQueryable().OrderBuilder(request)
            .ToPagedListAsync<WorkAreaCategory, WorkAreaCategoryItemResponse>(request, cancellationToken);
    }

    /// <summary>
    /// 获取作业面关联业务类型列表
    ///</summary>
    /// <param name="request">请求实体</param>
    /// <param name="cancellationToken">取消任务标识</param>
    /// <returns></returns>
    [DisplayName("获取作业面关联业务类型列表")]
    [ApiDescriptionSettings(Name = "list")]
    [HttpPost]
    public virtual async Task<IEnumerable<WorkAreaCategoryItemResponse>> GetListAsync(ListWorkAreaCategoryRequest request, CancellationToken cancellationToken = default)
    {
        // No Where clause is applied, so every row is mapped and returned.
        return await _repository.AsQueryable()
           .Select<WorkAreaCategoryItemResponse>()
           .ToListAsync(cancellationToken);
    }

    /// <summary>
    /// 获取单条作业面关联业务类型对象实例
    ///</summary>
    /// <param name="request">请Id求实体</param>
    /// <param name="cancellationToken">取消任务标识</param>
    /// <returns></returns>
    [ApiDescriptionSettings(Name = "Get")]
    [HttpGet]
    [DisplayName("获取单条作业面关联业务类型对象实例")]
    public virtual async Task<WorkAreaCategoryResponse> GetAsync([FromQuery] KeyWorkAreaCategoryRequest request, CancellationToken cancellationToken = default)
    {
        if (request is null)
            throw Oops.Oh(ErrorCode.param);

        // FirstAsync takes the first row whose Id equals the requested id.
        return await _repository.AsQueryable().Where(x => x.Id == request.Id)
           .Select<WorkAreaCategoryResponse>()
           .FirstAsync(cancellationToken);
    }

    /// <summary>
    /// 设置作业面关联业务类型
    ///</summary>
    /// <param name="request">请求实体</param>
    /// <param name="cancellationToken">取消任务标识</param>
    /// <returns></returns>
    [ApiDescriptionSettings(Name = "Set")]
    [HttpPost]
    [DisplayName("设置作业面关联业务类型")]
    [NonAction]
    public virtual async Task<bool> SetAsync(SetWorkAreaCategoryRequest request, CancellationToken cancellationToken = default)
    {
        if (request is null)
            throw Oops.Oh(ErrorCode.param);
        var result = false;
        // A non-positive Id skips the lookup, so the request is always added as a new row.
        var isExist = request.Id > 0 && await _repository.IsAnyAsync(x => x.Id == request.Id, cancellationToken);
        if (isExist)
            result = await UpdateAsync(request, cancellationToken);
        else
            (result, _) = await AddAsync(request, cancellationToken);
        return result;
    }

    /// <summary>
    /// 同步数据库实例
    ///</summary>
    /// <param name="request">请求实体</param>
    /// <param name="cancellationToken">取消任务标识</param>
    /// <returns></returns>
    [NonAction]
    [DisplayName("同步作业面关联业务类型")]
    public virtual async Task<bool> SyncAsync(SyncRequest<SetWorkAreaCategoryRequest> request, CancellationToken cancellationToken = default)
    {
        // Starts as a failure, so a delete without BusinessId, or a request without data,
        // reports failure and publishes nothing.
        SyncResultRequest result = SyncResult.Fail(request.TableName, request.Id, request.BusinessId);
        if (request.IsDeleted && request.BusinessId > 0)
        {
            // DeleteAsync throws when the row does not exist, so the sync deletes through the
            // repository and an unknown BusinessId ends as a Fail result.
            result = await _repository.DeleteAsync(x => x.Id == request.BusinessId, cancellationToken) ? SyncResult.Success(request.TableName, request.Id, request.BusinessId)
                : SyncResult.Fail(request.TableName, request.Id, request.BusinessId);
        }
        else if (!request.IsDeleted && request.Data.HasVal())
        {
            // A positive BusinessId overrides any Id in the payload, so the sync targets the row
            // the caller already knows.
            if (request.BusinessId > 0)
            {
                request.Data.Id = request.BusinessId;
            }
            // As in the upsert, Id 0 never matches, so a payload without any id is inserted.
            var isExist = request.Data.Id > 0 && await _repository.IsAnyAsync(x => x.Id == request.Data.Id, cancellationToken);
            if (isExist)
            {
                // BusinessId is set to the updated row's Id so the published result names the row
                // that was written.
                request.BusinessId = request.Data.Id;
                result = await UpdateAsync(request.Data, cancellationToken) ? SyncResult.Success(request.TableName, request.Id, request.BusinessId)
                   : SyncResult.Fail(request.TableName, request.Id, request.BusinessId);
            }
            else
            {
                var (isAdded, id) = await AddAsync(request.Data, cancellationToken);
                if (isAdded)
                {
                    // For example, if the insert creates row 42, BusinessId becomes 42 and the
                    // Success result carries 42.
                    request.BusinessId = id;
                }
                result = isAdded ? SyncResult.Success(request.TableName, request.Id, request.BusinessId)
                    : SyncResult.Fail(request.TableName, request.Id, request.BusinessId);
            }
        }

        // True is returned only when the write succeeded and a ResultEventId exists, so a
        // successful write with a blank ResultEventId still returns false.
        if (result is not null && result.SyncStatus == SyncStatus.Success && !string.IsNullOrWhiteSpace(request.ResultEventId))
        {
            await MessageCenter.PublishSyncResultAsync(request.ResultEventId, result, cancellationToken);
            return true;
        }
        return false;
    }

    /// <summary>
    /// 删除作业面关联业务类型
    ///</summary>
    /// <param name="request">请求实体</param>
    /// <param name="cancellationToken">取消任务标识</param>
    /// <returns></returns>
    [ApiDescriptionSettings(Name = "Delete")]
    [HttpDelete]
    [DisplayName("删除作业面关联业务类型")]
    public virtual async Task<bool> DeleteAsync([FromQuery] KeyWorkAreaCategoryRequest request, CancellationToken cancellationToken = default)
    {
        if (request is null)
            throw Oops.Oh(ErrorCode.param);

        // A missing id raises not_exist_error, so the caller gets an error instead of a false
        // result.
        if (!await _repository.IsAnyAsync(x => x.Id == request.Id, cancellationToken))
            throw Oops.Oh(ErrorCode.not_exist_error);

        return await _repository.DeleteAsync(x => x.Id == request.Id, cancellationToken);
    }

    private async Task<(bool isSuccess, long id)> AddAsync(SetWorkAreaCategoryRequest request, CancellationToken cancellationToken = default)
    {
        if (request is null)
            throw Oops.Oh(ErrorCode.param);
        
        // Adapt maps the request onto a new entity, which copies Id as well, so the caller decides
        // which key is written.
        var item = request.Adapt<WorkAreaCategory>();
        bool result = false;
        if (item.HasVal())
        {
            if (await _repository.InsertAsync(item, cancellationToken))
            {
                // The insert counts as successful only if the entity has a positive Id afterwards.
                result = item.Id > 0;
            }
        }
        // A failed insert always returns id 0, so callers never see a partial key.
        return (result, result ? item.Id : 0);
    }

    private async Task<bool> UpdateAsync(SetWorkAreaCategoryRequest request, CancellationToken cancellationToken = default)
    {
        if (request is null)
            throw Oops.Oh(ErrorCode.param);

        var item = request.Adapt<WorkAreaCategory>();
        bool result = false;
        if (item.HasVal())
        {
            // With ignoreAllNullColumns, properties that are null in the request are left out of
            // the UPDATE, so stored values remain; the method reports success only if at least one
            // row was affected, so an Id with no matching row gives false.
            result = await _repository.AsUpdateable(item)
                   .IgnoreColumns(ignoreAllNullColumns: true)
                   .ExecuteCommandAsync(cancellationToken) > 0;
        }
        return result;
    }
}
