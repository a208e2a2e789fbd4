using RenneVik.Enums;

namespace RenneVik.Request;

/// <summary>
/// 数据同步请求
/// </summary>
public class SyncRequest<T>
{
    /// <summary>
    /// 来源表名
    /// </summary>
    public string TableName { get; set; }

    /// <summary>
    /// 来源记录 Id
    /// </summary>
    public long Id { get; set; }

    /// <summary>
    /// 本系统记录 Id
    /// </summary>
    public long BusinessId { get; set; }

    /// <summary>
    /// 是否删除
    /// </summary>
    public bool IsDeleted { get; set; }

    /// <summary>
    /// 同步数据
    /// </summary>
    public T Data { get; set; }

    /// <summary>
    /// 同步结果回调主题
    /// </summary>
    public string ResultEventId { get; set; }
}

/// <summary>
/// 同步结果
/// </summary>
public class SyncResultRequest
{
    public string TableName { get; set; }

    public long Id { get; set; }

    public long BusinessId { get; set; }

    public SyncStatus SyncStatus { get; set; }
}

/// <summary>
/// 同步结果
/// </summary>
public class SyncResult : SyncResultRequest
{
    public static SyncResult Success(string tableName, long id, long businessId) => Create(tableName, id, businessId, SyncStatus.Success);

    public static SyncResult Fail(string tableName, long id, long businessId) => Create(tableName, id, businessId, SyncStatus.Fail);

    static SyncResult Create(string tableName, long id, long businessId, SyncStatus status) => new()
    {
        TableName = tableName,
        Id = id,
        BusinessId = businessId,
        SyncStatus = status
    };
}
