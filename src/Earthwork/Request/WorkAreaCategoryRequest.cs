using RenneVik.Request;

namespace RenneVik.Earthwork.Request;

/// <summary>
/// 作业面关联业务类型分页请求
/// </summary>
public class PageWorkAreaCategoryRequest : PageRequest
{
}

/// <summary>
/// 作业面关联业务类型列表请求
/// </summary>
public class ListWorkAreaCategoryRequest
{
}

/// <summary>
/// 作业面关联业务类型主键请求
/// </summary>
public class KeyWorkAreaCategoryRequest
{
    /// <summary>主键</summary>
    public long Id { get; set; }
}

/// <summary>
/// 设置作业面关联业务类型请求
/// </summary>
public class SetWorkAreaCategoryRequest
{
    /// <summary>主键，0 表示新增</summary>
    public long Id { get; set; }

    /// <summary>作业面 Id</summary>
    public long WAId { get; set; }

    /// <summary>业务类型</summary>
    public RenneVik.Enums.WorkAreaCategory Category { get; set; }

    /// <summary>类型</summary>
    public int Type { get; set; }
}
