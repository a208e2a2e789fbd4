using WorkAreaCategory = RenneVik.Enums.WorkAreaCategory;

namespace RenneVik.Earthwork.Response;

/// <summary>
/// 作业面关联业务类型列表项
/// </summary>
public class WorkAreaCategoryItemResponse
{
    /// <summary>主键</summary>
    public long Id { get; set; }

    /// <summary>作业面 Id</summary>
    public long WAId { get; set; }

    /// <summary>业务类型</summary>
    public WorkAreaCategory Category { get; set; }

    /// <summary>类型</summary>
    public int Type { get; set; }
}

/// <summary>
/// 作业面关联业务类型
/// </summary>
public class WorkAreaCategoryResponse : WorkAreaCategoryItemResponse
{
}

/// <summary>
/// 作业面及其业务类型
/// </summary>
public class WorkAreaCategoryCorrelationResponse
{
    /// <summary>作业面 Id</summary>
    public long Id { get; set; }

    /// <summary>作业面名称</summary>
    public string Name { get; set; }

    /// <summary>类型是否为 0</summary>
    public bool Bulk { get; set; }

    /// <summary>业务类型</summary>
    public WorkAreaCategory Category { get; set; }

    /// <summary>类型</summary>
    public int GeometryType { get; set; }
}
