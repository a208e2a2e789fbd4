/*
 * Generic repository for entity type T over one ISqlSugarClient. Query, update and delete builders
 * come straight from the client, while inserts, lookup by key and soft deletion are built here.
 * The key property is found once per T by reflection. It is used both to assign new ids before
 * inserting and to build the equality expression in GetByIdAsync. Soft deletion sets IsDeleted and
 * DeletedTime by reflection when T declares them.
 */
using System.Linq.Expressions;
using System.Reflection;
using SqlSugar;

namespace RenneVik.DataAccess.SqlSugar;

/// <summary>
/// 实体仓储
/// </summary>
public interface ISqlSugarRepository<T> where T : class, new()
{
    /// <summary>
    /// 数据库客户端（与仓储同一作用域）
    /// </summary>
    ISqlSugarClient Context { get; }

    ISugarQueryable<T> AsQueryable();

    /// <summary>
    /// 按条件更新（SetColumns + Where）
    /// </summary>
    IUpdateable<T> AsUpdateable();

    IUpdateable<T> AsUpdateable(T entity);

    IUpdateable<T> AsUpdateable(IEnumerable<T> entities);

    /// <summary>
    /// 插入一行：总是生成新主键并写回实体
    /// </summary>
    Task<bool> InsertAsync(T entity, CancellationToken cancellationToken = default);

    /// <summary>
    /// 插入多行：每行生成新主键并写回实体；全部插入时为 true
    /// </summary>
    Task<bool> InsertRangeAsync(IEnumerable<T> entities, CancellationToken cancellationToken = default);

    Task<bool> IsAnyAsync(Expression<Func<T, bool>> predicate, CancellationToken cancellationToken = default);

    /// <summary>
    /// 按主键取一行，没有时为 null
    /// </summary>
    Task<T> GetByIdAsync(object id, CancellationToken cancellationToken = default);

    Task<T> GetFirstAsync(Expression<Func<T, bool>> predicate, CancellationToken cancellationToken = default);

    /// <summary>
    /// 真删除满足条件的行，删除了行时为 true
    /// </summary>
    Task<bool> DeleteAsync(Expression<Func<T, bool>> predicate, CancellationToken cancellationToken = default);

    /// <summary>
    /// 假删除：IsDeleted 置为 true（有 DeletedTime 时记下删除时间），返回更新的行数
    /// </summary>
    Task<int> FakeDeleteAsync(T entity, CancellationToken cancellationToken = default);
}

/// <summary>
/// 实体仓储
/// </summary>
public class SqlSugarRepository<T>(ISqlSugarClient context) : ISqlSugarRepository<T> where T : class, new()
{
    /// <summary>
    /// Resolved once per closed T, since static fields belong to each generic instantiation: the
    /// property whose SugarColumn has IsPrimaryKey, falling back to one named Id.
    /// </summary>
    private static readonly PropertyInfo Key = typeof(T).GetProperties()
        .FirstOrDefault(p => p.GetCustomAttribute<SugarColumnAttribute>()?.IsPrimaryKey == true) ?? typeof(T).GetProperty("Id");

    /// <inheritdoc />
    public ISqlSugarClient Context { get; } = context;

    /// <inheritdoc />
    public ISugarQueryable<T> AsQueryable() => Context.Queryable<T>();

    /// <inheritdoc />
    public IUpdateable<T> AsUpdateable() => Context.Updateable<T>();

    /// <inheritdoc />
    public IUpdateable<T> AsUpdateable(T entity) => Context.Updateable<T>([entity]);

    /// <inheritdoc />
    public IUpdateable<T> AsUpdateable(IEnumerable<T> entities) => Context.Updateable(entities);

    /// <inheritdoc />
    public async Task<bool> InsertAsync(T entity, CancellationToken cancellationToken = default) =>
        await InsertRangeAsync([entity], cancellationToken);

    /// <inheritdoc />
    public async Task<bool> InsertRangeAsync(IEnumerable<T> entities, CancellationToken cancellationToken = default)
    {
        // The input is materialized once, so ids go onto the same objects that are inserted and
        // counted; a lazy sequence enumerated twice could yield new objects.
        var rows = entities.ToList();
        // Any id already on an entity is overwritten with SugarKeys.NextId().
        foreach (var row in rows) Key.SetValue(row, SugarKeys.NextId());
        // True only when the reported affected-row count matches the number of rows sent.
        return await Context.Insertable(rows).ExecuteCommandAsync(cancellationToken) == rows.Count;
    }

    /// <inheritdoc />
    public Task<bool> IsAnyAsync(Expression<Func<T, bool>> predicate, CancellationToken cancellationToken = default) =>
        AsQueryable().Where(predicate).AnyAsync(cancellationToken);

    /// <inheritdoc />
    public Task<T> GetByIdAsync(object id, CancellationToken cancellationToken = default)
    {
        var row = Expression.Parameter(typeof(T), "x");
        // Convert.ChangeType lets the id arrive as another type; for example int 5 or "5" becomes
        // long 5 for a long key, so Expression.Equal sees matching types.
        var equal = Expression.Equal(Expression.Property(row, Key), Expression.Constant(Convert.ChangeType(id, Key.PropertyType)));
        // The built lambda is x => x.Key == id, handed on to GetFirstAsync.
        return GetFirstAsync(Expression.Lambda<Func<T, bool>>(equal, row), cancellationToken);
    }

    /// <inheritdoc />
    public Task<T> GetFirstAsync(Expression<Func<T, bool>> predicate, CancellationToken cancellationToken = default) =>
        AsQueryable().FirstAsync(predicate, cancellationToken);

    /// <inheritdoc />
    public async Task<bool> DeleteAsync(Expression<Func<T, bool>> predicate, CancellationToken cancellationToken = default) =>
        await Context.Deleteable<T>().Where(predicate).ExecuteCommandAsync(cancellationToken) > 0;

    /// <inheritdoc />
    public Task<int> FakeDeleteAsync(T entity, CancellationToken cancellationToken = default)
    {
        var columns = new List<string>();
        // DeletedTime takes DateTime.Now, which is local time.
        foreach (var (name, value) in new (string, object)[] { ("IsDeleted", true), ("DeletedTime", DateTime.Now) })
        {
            var property = typeof(T).GetProperty(name);
            // Properties that T lacks are skipped, so only columns that exist are set and listed.
            if (property == null) continue;
            property.SetValue(entity, value);
            columns.Add(name);
        }
        if (columns.Count == 0) throw new InvalidOperationException($"{typeof(T).Name} 没有 IsDeleted，不能假删除");
        // UpdateColumns limits the UPDATE to the flags just set; the entity's other values are not
        // written.
        return AsUpdateable(entity).UpdateColumns([.. columns]).ExecuteCommandAsync(cancellationToken);
    }
}
