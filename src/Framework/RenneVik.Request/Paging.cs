namespace RenneVik.Request;

/// <summary>
/// 分页与排序请求基类
/// </summary>
public class PageRequest
{
    /// <summary>
    /// 页码，从 1 开始
    /// </summary>
    public int Page { get; set; } = 1;

    /// <summary>
    /// 每页条数
    /// </summary>
    public int Size { get; set; } = 20;

    /// <summary>
    /// 排序字段（属性名）
    /// </summary>
    public string Sort { get; set; }

    /// <summary>
    /// 是否倒序
    /// </summary>
    public bool? Desc { get; set; }
}

/// <summary>
/// 分页结果
/// </summary>
public interface IPagedList<T>
{
    IEnumerable<T> Items { get; }

    int Page { get; }

    int PageSize { get; }

    int Total { get; }
}

/// <summary>
/// 分页结果
/// </summary>
public class PagedList<T> : IPagedList<T>
{
    public IEnumerable<T> Items { get; set; }

    public int Page { get; set; }

    public int PageSize { get; set; }

    public int Total { get; set; }
}
