// Stand-in for the SqlSugar ORM (not served): queries. The table's rows are read (simple equality filters pushed into SQL) and the LINQ expressions are compiled and evaluated in memory.
using System.Linq.Expressions;
using System.Reflection;

namespace SqlSugar;

/// <summary>
/// 查询
/// </summary>
public interface ISugarQueryable<T>
{
    ISugarQueryable<T> Where(Expression<Func<T, bool>> expression);

    ISugarQueryable<T> WhereIF(bool isWhere, Expression<Func<T, bool>> expression);

    /// <summary>
    /// 排序；连续调用时后者为次要排序
    /// </summary>
    ISugarQueryable<T> OrderBy(Expression<Func<T, object>> expression, OrderByType type = OrderByType.Asc);

    ISugarQueryable<T> OrderByDescending(Expression<Func<T, object>> expression);

    ISugarQueryable<T> Take(int num);

    /// <summary>
    /// 按同名属性映射为 TResult
    /// </summary>
    ISugarQueryable<TResult> Select<TResult>();

    ISugarQueryable<TResult> Select<TResult>(Expression<Func<T, TResult>> expression);

    /// <summary>
    /// 填充 [Navigate] 一对多列表属性
    /// </summary>
    ISugarQueryable<T> Includes<TReturn>(Expression<Func<T, List<TReturn>>> include) where TReturn : class, new();

    ISugarQueryable<T, T2> InnerJoin<T2>(Expression<Func<T, T2, bool>> joinExpression) where T2 : class, new();

    /// <summary>
    /// 左连接；右边没有匹配时为属性取默认值的新 T2
    /// </summary>
    ISugarQueryable<T, T2> LeftJoin<T2>(ISugarQueryable<T2> joinQueryable, Expression<Func<T, T2, bool>> joinExpression) where T2 : class, new();

    /// <summary>
    /// 第一行，没有时为默认值
    /// </summary>
    Task<T> FirstAsync(CancellationToken cancellationToken = default);

    Task<T> FirstAsync(Expression<Func<T, bool>> expression, CancellationToken cancellationToken = default);

    Task<bool> AnyAsync(CancellationToken cancellationToken = default);

    Task<List<T>> ToListAsync(CancellationToken cancellationToken = default);

    /// <summary>
    /// 分页（页码从 1 开始），totalNumber 得到不分页的总行数
    /// </summary>
    Task<List<T>> ToPageListAsync(int pageNumber, int pageSize, RefAsync<int> totalNumber, CancellationToken cancellationToken = default);
}

/// <summary>
/// 两表连接查询
/// </summary>
public interface ISugarQueryable<T, T2>
{
    ISugarQueryable<T, T2> Where(Expression<Func<T, bool>> expression);

    ISugarQueryable<T, T2> Where(Expression<Func<T, T2, bool>> expression);

    ISugarQueryable<TResult> Select<TResult>(Expression<Func<T, T2, TResult>> expression);
}

internal sealed class SugarQueryable<T> : ISugarQueryable<T>
{
    private delegate Task<IEnumerable<T>> Step(IEnumerable<T> rows, CancellationToken cancellationToken);

    private readonly SqlSugarClient _db;
    private readonly Func<CancellationToken, Task<IEnumerable<T>>> _load;
    // 仍是单表查询时：下推到 SQL 的相等条件与读出后的内存步骤（过滤、Includes）
    private readonly List<(SugarColumnInfo Column, object Value)> _conditions;
    private readonly Step _after;

    internal SugarQueryable(SqlSugarClient db, List<(SugarColumnInfo, object)> conditions, Func<IEnumerable<T>, CancellationToken, Task<IEnumerable<T>>> after)
        => (_db, _conditions, _after) = (db, conditions, new Step(after));

    internal SugarQueryable(SqlSugarClient db, Func<CancellationToken, Task<IEnumerable<T>>> load) => (_db, _load) = (db, load);

    internal async Task<IEnumerable<T>> LoadAsync(CancellationToken cancellationToken) => _conditions == null
        ? await _load(cancellationToken)
        : await _after(await _db.ReadAsync<T>(_conditions, cancellationToken), cancellationToken);

    /// <summary>
    /// Each step wraps this queryable in a new one and leaves this one unchanged, so a Where or
    /// OrderBy whose returned value is dropped has no effect. SqlSugar's own queryable instead adds
    /// the step to itself and returns the same object.
    /// </summary>
    private SugarQueryable<T> Then(Step step, IEnumerable<(SugarColumnInfo, object)> pushed = null) => _conditions == null
        ? new SugarQueryable<T>(_db, async ct => await step(await _load(ct), ct))
        : new SugarQueryable<T>(_db, [.. _conditions, .. pushed ?? []], async (rows, ct) => await step(await _after(rows, ct), ct));

    private SugarQueryable<TResult> Map<TResult>(Func<IEnumerable<T>, IEnumerable<TResult>> map) => new(_db, async ct => map(await LoadAsync(ct)));

    public ISugarQueryable<T> Where(Expression<Func<T, bool>> expression)
    {
        var predicate = expression.Compile();
        var pushed = new List<(SugarColumnInfo, object)>();
        if (_conditions != null) Push(expression.Body, expression.Parameters[0], pushed);
        return Then((rows, _) => Task.FromResult(rows.Where(predicate)), pushed);
    }

    public ISugarQueryable<T> WhereIF(bool isWhere, Expression<Func<T, bool>> expression) => isWhere ? Where(expression) : this;

    public ISugarQueryable<T> OrderBy(Expression<Func<T, object>> expression, OrderByType type = OrderByType.Asc)
    {
        var key = expression.Compile();
        return Map(rows => (rows, type) switch
        {
            (IOrderedEnumerable<T> o, OrderByType.Desc) => o.ThenByDescending(key),
            (IOrderedEnumerable<T> o, _) => o.ThenBy(key),
            (_, OrderByType.Desc) => rows.OrderByDescending(key),
            _ => rows.OrderBy(key)
        });
    }

    public ISugarQueryable<T> OrderByDescending(Expression<Func<T, object>> expression) => OrderBy(expression, OrderByType.Desc);

    public ISugarQueryable<T> Take(int num) => Map(rows => rows.Take(num));

    public ISugarQueryable<TResult> Select<TResult>()
    {
        var pairs = typeof(TResult).GetProperties().Where(p => p.CanWrite)
            .Select(target => (target, source: typeof(T).GetProperty(target.Name)))
            .Where(p => p.source != null && (p.target.PropertyType.IsAssignableFrom(p.source.PropertyType) || Nullable.GetUnderlyingType(p.target.PropertyType) == p.source.PropertyType))
            .ToList();
        return Map(rows => rows.Select(row =>
        {
            var result = Activator.CreateInstance<TResult>();
            foreach (var (target, source) in pairs) target.SetValue(result, source.GetValue(row));
            return result;
        }));
    }

    public ISugarQueryable<TResult> Select<TResult>(Expression<Func<T, TResult>> expression)
    {
        var selector = expression.Compile();
        return Map(rows => rows.Select(selector));
    }

    public ISugarQueryable<T> Includes<TReturn>(Expression<Func<T, List<TReturn>>> include) where TReturn : class, new()
    {
        var property = (PropertyInfo)((MemberExpression)include.Body).Member;
        var navigate = property.GetCustomAttribute<NavigateAttribute>() ?? throw new NotSupportedException($"{property.Name} 没有 [Navigate]");
        var ownKey = navigate.Name2 != null ? typeof(T).GetProperty(navigate.Name2) : SugarEntityInfo.Get(typeof(T)).Key.Property;
        var childKey = typeof(TReturn).GetProperty(navigate.Name);
        return Then(async (rows, ct) =>
        {
            var list = rows.ToList();
            var children = (await _db.Queryable<TReturn>().ToListAsync(ct)).ToLookup(c => childKey.GetValue(c));
            foreach (var row in list) property.SetValue(row, children[ownKey.GetValue(row)].ToList());
            return list;
        });
    }

    public ISugarQueryable<T, T2> InnerJoin<T2>(Expression<Func<T, T2, bool>> joinExpression) where T2 : class, new()
        => Join(_db.Queryable<T2>(), joinExpression, false);

    public ISugarQueryable<T, T2> LeftJoin<T2>(ISugarQueryable<T2> joinQueryable, Expression<Func<T, T2, bool>> joinExpression) where T2 : class, new()
        => Join(joinQueryable, joinExpression, true);

    private SugarQueryable<T, T2> Join<T2>(ISugarQueryable<T2> right, Expression<Func<T, T2, bool>> joinExpression, bool leftJoin) where T2 : class, new()
    {
        var on = joinExpression.Compile();
        return new SugarQueryable<T, T2>(_db, async ct =>
        {
            var others = (await ((SugarQueryable<T2>)right).LoadAsync(ct)).ToList();
            return (await LoadAsync(ct)).SelectMany(a =>
            {
                var matches = others.Where(b => on(a, b)).Select(b => (a, b)).ToList();
                if (leftJoin && matches.Count == 0) matches.Add((a, new T2()));
                return matches;
            });
        });
    }

    public async Task<T> FirstAsync(CancellationToken cancellationToken = default) => (await LoadAsync(cancellationToken)).FirstOrDefault();

    public Task<T> FirstAsync(Expression<Func<T, bool>> expression, CancellationToken cancellationToken = default) => Where(expression).FirstAsync(cancellationToken);

    public async Task<bool> AnyAsync(CancellationToken cancellationToken = default) => (await LoadAsync(cancellationToken)).Any();

    public async Task<List<T>> ToListAsync(CancellationToken cancellationToken = default) => (await LoadAsync(cancellationToken)).ToList();

    public async Task<List<T>> ToPageListAsync(int pageNumber, int pageSize, RefAsync<int> totalNumber, CancellationToken cancellationToken = default)
    {
        var rows = await ToListAsync(cancellationToken);
        totalNumber.Value = rows.Count;
        return rows.Skip((Math.Max(pageNumber, 1) - 1) * pageSize).Take(pageSize).ToList();
    }

    /// <summary>
    /// 把 AND 连接的 x.Col == 值 条件（整数、枚举、布尔、字符串列，值不为 null）下推到 SQL；其余条件只在内存中求值
    /// </summary>
    private static void Push(Expression body, ParameterExpression parameter, List<(SugarColumnInfo, object)> pushed)
    {
        if (body is not BinaryExpression binary) return;
        if (binary.NodeType == ExpressionType.AndAlso)
        {
            Push(binary.Left, parameter, pushed);
            Push(binary.Right, parameter, pushed);
            return;
        }
        if (binary.NodeType != ExpressionType.Equal) return;
        var (member, other) = SugarEntityInfo.Strip(binary.Left) is MemberExpression l && l.Expression == parameter ? (l, binary.Right)
            : SugarEntityInfo.Strip(binary.Right) is MemberExpression r && r.Expression == parameter ? (r, binary.Left) : (null, null);
        var column = member == null ? null : SugarEntityInfo.Get(typeof(T)).Column(member.Member.Name);
        var type = column == null ? null : Nullable.GetUnderlyingType(column.Property.PropertyType) ?? column.Property.PropertyType;
        if (column?.Converter != null || !(type == typeof(long) || type == typeof(int) || type == typeof(bool) || type == typeof(string) || type?.IsEnum == true))
            return;
        object value;
        try { value = SugarEntityInfo.Evaluate(other); }
        catch { return; } // 值依赖行参数或求值出错：留给内存求值
        if (value != null) pushed.Add((column, column.ToDb(value)));
    }
}

internal sealed class SugarQueryable<T, T2>(SqlSugarClient db, Func<CancellationToken, Task<IEnumerable<(T, T2)>>> load) : ISugarQueryable<T, T2>
{
    public ISugarQueryable<T, T2> Where(Expression<Func<T, bool>> expression)
    {
        var predicate = expression.Compile();
        return new SugarQueryable<T, T2>(db, async ct => (await load(ct)).Where(r => predicate(r.Item1)));
    }

    public ISugarQueryable<T, T2> Where(Expression<Func<T, T2, bool>> expression)
    {
        var predicate = expression.Compile();
        return new SugarQueryable<T, T2>(db, async ct => (await load(ct)).Where(r => predicate(r.Item1, r.Item2)));
    }

    public ISugarQueryable<TResult> Select<TResult>(Expression<Func<T, T2, TResult>> expression)
    {
        var selector = expression.Compile();
        return new SugarQueryable<TResult>(db, async ct => (await load(ct)).Select(r => selector(r.Item1, r.Item2)));
    }
}
