/*
 * Adds request-driven sorting and paging to SqlSugar queries. OrderBuilder finds a sort property
 * by reflection and builds an x => (object)x.Prop key. ToPagedListAsync runs one paged query that
 * also fills in the total count, then maps the rows to the response type with Mapster.
 */
using System.Linq.Expressions;
using System.Reflection;
using Mapster;
using RenneVik.Request;
using SqlSugar;

namespace RenneVik.DataAccess.SqlSugar;

/// <summary>
/// 排序与分页扩展
/// </summary>
public static class SugarQueryableExtensions
{
    /// <summary>
    /// 按请求排序：request.Sort 为 T 的属性名（不分大小写，可带 "a." 之类前缀）时按它，否则按默认字段；
    /// 方向为 request.Desc，未给时为 descending；两者都不是 T 的属性时不排序
    /// </summary>
    /// <param name="query">查询</param>
    /// <param name="request">分页排序请求</param>
    /// <param name="prefix">表别名前缀（在内存中求值，不需要）</param>
    /// <param name="defaultField">默认排序字段</param>
    /// <param name="descending">默认是否倒序</param>
    public static ISugarQueryable<T> OrderBuilder<T>(this ISugarQueryable<T> query, PageRequest request, string prefix = "", string defaultField = "Id", bool descending = true)
    {
        // Only the part after the last dot is looked up, case-insensitively, so "a.createTime"
        // finds CreateTime. A name without a dot (LastIndexOf gives -1) is kept whole, and a blank
        // name gives null.
        static PropertyInfo Find(string name) => string.IsNullOrWhiteSpace(name) ? null
            : typeof(T).GetProperty(name[(name.LastIndexOf('.') + 1)..].Trim(), BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
        // An unknown or missing Sort falls back to defaultField; if that is not a property either,
        // the query comes back unordered.
        var property = Find(request?.Sort) ?? Find(defaultField);
        if (property == null) return query;
        var row = Expression.Parameter(typeof(T), "x");
        // Boxing to object lets one key type serve properties of any type.
        var key = Expression.Lambda<Func<T, object>>(Expression.Convert(Expression.Property(row, property), typeof(object)), row);
        // ?? binds tighter than ?:, so a set request.Desc wins, otherwise descending applies;
        // Desc=false sorts ascending even though the default is descending.
        return query.OrderBy(key, request?.Desc ?? descending ? OrderByType.Desc : OrderByType.Asc);
    }

    /// <summary>
    /// 分页并按属性名映射为 TResponse（Mapster）
    /// </summary>
    public static async Task<IPagedList<TResponse>> ToPagedListAsync<TEntity, TResponse>(this ISugarQueryable<TEntity> query, PageRequest request, CancellationToken cancellationToken = default)
    {
        // RefAsync lets the async paging call write the total row count back.
        RefAsync<int> total = 0;
        // Page is 1-based, so Page 3 with Size 20 returns rows 41 to 60.
        var items = await query.ToPageListAsync(request.Page, request.Size, total, cancellationToken);
        // Page and PageSize echo the request. Total counts every matching row, not just this page.
        return new PagedList<TResponse>
        {
            Items = items.Adapt<List<TResponse>>(),
            Page = request.Page,
            PageSize = request.Size,
            Total = total
        };
    }
}
