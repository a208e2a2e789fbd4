// Stand-in for the SqlSugar ORM (not served): inserts, updates, deletes and Storageable, as parameterised SQL by primary key.
using System.Linq.Expressions;

namespace SqlSugar;

/// <summary>
/// 插入
/// </summary>
public interface IInsertable<T>
{
    /// <summary>
    /// 执行，返回插入行数；值为 null 的列不写入（取列默认值）
    /// </summary>
    Task<int> ExecuteCommandAsync(CancellationToken cancellationToken = default);
}

/// <summary>
/// 更新
/// </summary>
public interface IUpdateable<T>
{
    /// <summary>
    /// 只更新这些列：it => it.Col 或 it => new { it.A, it.B }
    /// </summary>
    IUpdateable<T> UpdateColumns(Expression<Func<T, object>> columns);

    IUpdateable<T> UpdateColumns(params string[] columns);

    /// <summary>
    /// 设置列：it => it.Col == 值
    /// </summary>
    IUpdateable<T> SetColumns(Expression<Func<T, bool>> column);

    IUpdateable<T> SetColumnsIF(bool isUpdateColumns, Expression<Func<T, bool>> column);

    /// <summary>
    /// ignoreAllNullColumns：值为 null 的列不更新（其余参数不起作用）
    /// </summary>
    IUpdateable<T> IgnoreColumns(bool ignoreAllNullColumns, bool isOffIdentity = false, bool ignoreAllDefaultValue = false);

    /// <summary>
    /// 按条件更新时选中的行
    /// </summary>
    IUpdateable<T> Where(Expression<Func<T, bool>> expression);

    /// <summary>
    /// 执行，返回匹配的行数
    /// </summary>
    Task<int> ExecuteCommandAsync(CancellationToken cancellationToken = default);

    Task<bool> ExecuteCommandHasChangeAsync(CancellationToken cancellationToken = default);
}

/// <summary>
/// 删除
/// </summary>
public interface IDeleteable<T>
{
    IDeleteable<T> Where(Expression<Func<T, bool>> expression);

    Task<int> ExecuteCommandAsync(CancellationToken cancellationToken = default);
}

/// <summary>
/// 插入或更新
/// </summary>
public interface IStorageable<T>
{
    /// <summary>
    /// 判断已存在的列：it => new { it.A, it.B }；不调用时按主键
    /// </summary>
    IStorageable<T> WhereColumns(Expression<Func<T, object>> columns);

    StorageableResult<T> ToStorage();
}

/// <summary>
/// 插入或更新的两部分；首次执行时读表并分组，已存在的行取得原主键
/// </summary>
public sealed class StorageableResult<T>
{
    internal StorageableResult(IInsertable<T> insertable, IUpdateable<T> updateable) => (AsInsertable, AsUpdateable) = (insertable, updateable);

    public IInsertable<T> AsInsertable { get; }

    public IUpdateable<T> AsUpdateable { get; }
}

internal sealed class SugarInsertable<T>(SqlSugarClient db, Func<CancellationToken, Task<List<T>>> rows) : IInsertable<T> where T : class, new()
{
    public async Task<int> ExecuteCommandAsync(CancellationToken cancellationToken = default)
    {
        var info = SugarEntityInfo.Get(typeof(T));
        var statements = (await rows(cancellationToken)).Select(row =>
        {
            if (info.Key?.Property.PropertyType == typeof(long) && (long)info.Key.Property.GetValue(row) == 0)
                info.Key.Property.SetValue(row, SugarKeys.NextId());
            // Here, columns whose value is null are left out of the INSERT. SqlSugar's own insert
            // writes NULL for them unless it is told to ignore null columns.
            var columns = info.Columns.Select(c => (c, value: c.Property.GetValue(row))).Where(c => c.value != null).ToList();
            var sql = new SqlStatement();
            sql.Text = $"INSERT INTO {info.Quoted} ({string.Join(", ", columns.Select(c => c.c.Quoted))}) VALUES ({string.Join(", ", columns.Select(c => c.c.ParameterSql(sql.Add(c.c.ToDb(c.value)))))})";
            return sql;
        }).ToList();
        return await db.ExecuteAsync(statements, cancellationToken);
    }
}

internal sealed class SugarUpdateable<T>(SqlSugarClient db, Func<CancellationToken, Task<List<T>>> rows) : IUpdateable<T> where T : class, new()
{
    private readonly SugarEntityInfo _info = SugarEntityInfo.Get(typeof(T));
    private readonly List<(SugarColumnInfo Column, object Value)> _sets = [];
    private HashSet<string> _only;
    private bool _ignoreNull;
    private Expression<Func<T, bool>> _where;

    public IUpdateable<T> UpdateColumns(Expression<Func<T, object>> columns) => UpdateColumns(SugarEntityInfo.MemberNames(columns));

    public IUpdateable<T> UpdateColumns(params string[] columns)
    {
        _only = [.. columns];
        return this;
    }

    public IUpdateable<T> SetColumns(Expression<Func<T, bool>> column)
    {
        var equal = (BinaryExpression)column.Body;
        var name = ((MemberExpression)SugarEntityInfo.Strip(equal.Left)).Member.Name;
        _sets.Add((_info.Column(name), SugarEntityInfo.Evaluate(equal.Right)));
        return this;
    }

    public IUpdateable<T> SetColumnsIF(bool isUpdateColumns, Expression<Func<T, bool>> column) => isUpdateColumns ? SetColumns(column) : this;

    public IUpdateable<T> IgnoreColumns(bool ignoreAllNullColumns, bool isOffIdentity = false, bool ignoreAllDefaultValue = false)
    {
        _ignoreNull = ignoreAllNullColumns;
        return this;
    }

    public IUpdateable<T> Where(Expression<Func<T, bool>> expression)
    {
        _where = expression;
        return this;
    }

    public async Task<int> ExecuteCommandAsync(CancellationToken cancellationToken = default)
    {
        var statements = new List<SqlStatement>();
        if (rows == null)
        {
            // 按条件更新：在内存中求出匹配的主键，再按主键更新
            var query = db.Queryable<T>();
            if (_where != null) query = query.Where(_where);
            var keys = (await query.ToListAsync(cancellationToken)).Select(r => _info.Key.Property.GetValue(r)).ToList();
            if (keys.Count > 0 && _sets.Count > 0)
                statements.Add(Update(_sets, keys));
        }
        else
        {
            foreach (var row in await rows(cancellationToken))
            {
                var columns = _info.Columns
                    .Where(c => c != _info.Key && c.Attribute?.IsOnlyIgnoreUpdate != true && (_only == null || _only.Contains(c.Name)))
                    .Select(c => (c, c.Property.GetValue(row)))
                    .Where(c => !_ignoreNull || c.Item2 != null)
                    .Concat(_sets)
                    .ToList();
                if (columns.Count > 0)
                    statements.Add(Update(columns, [_info.Key.Property.GetValue(row)]));
            }
        }
        return await db.ExecuteAsync(statements, cancellationToken);
    }

    public async Task<bool> ExecuteCommandHasChangeAsync(CancellationToken cancellationToken = default) => await ExecuteCommandAsync(cancellationToken) > 0;

    private SqlStatement Update(IEnumerable<(SugarColumnInfo Column, object Value)> columns, List<object> keys)
    {
        var sql = new SqlStatement();
        var sets = string.Join(", ", columns.Select(c => $"{c.Column.Quoted} = {c.Column.ParameterSql(sql.Add(c.Column.ToDb(c.Value)))}"));
        sql.Text = $"UPDATE {_info.Quoted} SET {sets} WHERE {_info.Key.Quoted} IN ({string.Join(", ", keys.Select(sql.Add))})";
        return sql;
    }
}

internal sealed class SugarDeleteable<T>(SqlSugarClient db) : IDeleteable<T> where T : class, new()
{
    private Expression<Func<T, bool>> _where;

    public IDeleteable<T> Where(Expression<Func<T, bool>> expression)
    {
        _where = expression;
        return this;
    }

    public async Task<int> ExecuteCommandAsync(CancellationToken cancellationToken = default)
    {
        var info = SugarEntityInfo.Get(typeof(T));
        var query = db.Queryable<T>();
        if (_where != null) query = query.Where(_where);
        var keys = (await query.ToListAsync(cancellationToken)).Select(r => info.Key.Property.GetValue(r)).ToList();
        if (keys.Count == 0) return 0;
        var sql = new SqlStatement();
        sql.Text = $"DELETE FROM {info.Quoted} WHERE {info.Key.Quoted} IN ({string.Join(", ", keys.Select(sql.Add))})";
        return await db.ExecuteAsync([sql], cancellationToken);
    }
}

internal sealed class SugarStorageable<T>(SqlSugarClient db, List<T> entities) : IStorageable<T> where T : class, new()
{
    private string[] _columns;

    public IStorageable<T> WhereColumns(Expression<Func<T, object>> columns)
    {
        _columns = SugarEntityInfo.MemberNames(columns);
        return this;
    }

    public StorageableResult<T> ToStorage()
    {
        var info = SugarEntityInfo.Get(typeof(T));
        var columns = (_columns ?? [info.Key.Name]).Select(n => info.Column(n).Property).ToList();
        Task<ILookup<bool, T>> split = null;
        async Task<ILookup<bool, T>> SplitAsync(CancellationToken ct)
        {
            var existing = await db.Queryable<T>().ToListAsync(ct);
            return entities.ToLookup(item =>
            {
                var match = existing.FirstOrDefault(e => columns.All(c => Equals(c.GetValue(e), c.GetValue(item))));
                if (match != null) info.Key.Property.SetValue(item, info.Key.Property.GetValue(match));
                return match != null;
            });
        }
        // Neither part reads the table until one of them is executed. SqlSugar's ToStorage reads
        // the table when it is called, so rows written between that call and the execution are
        // counted here but not there.
        return new StorageableResult<T>(
            new SugarInsertable<T>(db, async ct => (await (split ??= SplitAsync(ct)))[false].ToList()),
            new SugarUpdateable<T>(db, async ct => (await (split ??= SplitAsync(ct)))[true].ToList()));
    }
}
