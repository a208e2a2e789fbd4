// Stand-in for the SqlSugar ORM (not served): the client on MariaDB through MySqlConnector (reads, writes, code first, transactions).
using System.Reflection;
using MySqlConnector;

namespace SqlSugar;

/// <summary>
/// 数据库客户端
/// </summary>
public interface ISqlSugarClient
{
    /// <summary>
    /// 单表查询（读出表行后在内存中求值，简单的相等条件下推到 SQL）
    /// </summary>
    ISugarQueryable<T> Queryable<T>() where T : class, new();

    /// <summary>
    /// 插入；long 主键为 0 的行先生成主键
    /// </summary>
    IInsertable<T> Insertable<T>(IEnumerable<T> entities) where T : class, new();

    /// <summary>
    /// 按条件更新（SetColumns + Where）
    /// </summary>
    IUpdateable<T> Updateable<T>() where T : class, new();

    /// <summary>
    /// 按主键更新这些实体
    /// </summary>
    IUpdateable<T> Updateable<T>(IEnumerable<T> entities) where T : class, new();

    IDeleteable<T> Deleteable<T>() where T : class, new();

    /// <summary>
    /// 按 WhereColumns 将数据分为待插入与待更新
    /// </summary>
    IStorageable<T> Storageable<T>(List<T> entities) where T : class, new();

    ICodeFirst CodeFirst { get; }

    /// <summary>
    /// 开始事务；嵌套时只有最外层提交或回滚
    /// </summary>
    Task BeginTranAsync();

    Task CommitTranAsync();

    Task RollbackTranAsync();
}

/// <summary>
/// 由实体建表
/// </summary>
public interface ICodeFirst
{
    /// <summary>
    /// 建立缺少的表，给已有的表补上缺少的列
    /// </summary>
    void InitTables(params Type[] entityTypes);
}

/// <summary>
/// MariaDB 客户端：事务外每次操作用连接池中的一个连接，事务内都用事务的连接
/// </summary>
public sealed class SqlSugarClient(string connectionString) : ISqlSugarClient, ICodeFirst, IDisposable
{
    private MySqlConnection _connection;
    private MySqlTransaction _transaction;
    private int _depth;

    public ICodeFirst CodeFirst => this;

    public ISugarQueryable<T> Queryable<T>() where T : class, new() => new SugarQueryable<T>(this, [], (rows, _) => Task.FromResult(rows));

    public IInsertable<T> Insertable<T>(IEnumerable<T> entities) where T : class, new() => new SugarInsertable<T>(this, _ => Task.FromResult(entities.ToList()));

    public IUpdateable<T> Updateable<T>() where T : class, new() => new SugarUpdateable<T>(this, null);

    public IUpdateable<T> Updateable<T>(IEnumerable<T> entities) where T : class, new() => new SugarUpdateable<T>(this, _ => Task.FromResult(entities.ToList()));

    public IDeleteable<T> Deleteable<T>() where T : class, new() => new SugarDeleteable<T>(this);

    public IStorageable<T> Storageable<T>(List<T> entities) where T : class, new() => new SugarStorageable<T>(this, entities);

    public async Task BeginTranAsync()
    {
        if (_depth++ > 0) return;
        _connection = new MySqlConnection(connectionString);
        await _connection.OpenAsync();
        _transaction = await _connection.BeginTransactionAsync();
    }

    public async Task CommitTranAsync()
    {
        if (--_depth > 0) return;
        await _transaction.CommitAsync();
        Dispose();
    }

    public async Task RollbackTranAsync()
    {
        if (--_depth > 0) return;
        await _transaction.RollbackAsync();
        Dispose();
    }

    public void Dispose()
    {
        _transaction?.Dispose();
        _connection?.Dispose();
        (_transaction, _connection, _depth) = (null, null, 0);
    }

    /// <summary>
    /// 在事务连接或新连接上执行
    /// </summary>
    private async Task<TResult> UseAsync<TResult>(Func<MySqlCommand, Task<TResult>> work, CancellationToken cancellationToken)
    {
        if (_transaction != null)
        {
            await using var command = new MySqlCommand { Connection = _connection, Transaction = _transaction };
            return await work(command);
        }
        await using var connection = new MySqlConnection(connectionString);
        await connection.OpenAsync(cancellationToken);
        await using var other = connection.CreateCommand();
        return await work(other);
    }

    /// <summary>
    /// 读出表中满足相等条件的行
    /// </summary>
    internal Task<IEnumerable<T>> ReadAsync<T>(IReadOnlyCollection<(SugarColumnInfo Column, object Value)> conditions, CancellationToken cancellationToken)
    {
        var info = SugarEntityInfo.Get(typeof(T));
        var sql = new SqlStatement();
        sql.Text = $"SELECT {string.Join(", ", info.Columns.Select(c => c.SelectSql))} FROM {info.Quoted}";
        if (conditions.Count > 0)
            sql.Text += " WHERE " + string.Join(" AND ", conditions.Select(c => $"{c.Column.Quoted} = {sql.Add(c.Value)}"));
        return UseAsync<IEnumerable<T>>(async command =>
        {
            sql.Apply(command);
            var rows = new List<T>();
            await using var reader = await command.ExecuteReaderAsync(cancellationToken);
            while (await reader.ReadAsync(cancellationToken))
            {
                var row = Activator.CreateInstance<T>();
                for (var i = 0; i < info.Columns.Count; i++)
                {
                    var value = info.Columns[i].FromDb(reader.GetValue(i));
                    if (value != null || !info.Columns[i].Property.PropertyType.IsValueType)
                        info.Columns[i].Property.SetValue(row, value);
                }
                rows.Add(row);
            }
            return rows;
        }, cancellationToken);
    }

    /// <summary>
    /// 在同一连接上依次执行语句，返回影响行数之和
    /// </summary>
    internal Task<int> ExecuteAsync(IReadOnlyCollection<SqlStatement> statements, CancellationToken cancellationToken)
    {
        if (statements.Count == 0) return Task.FromResult(0);
        return UseAsync(async command =>
        {
            var rows = 0;
            foreach (var statement in statements)
            {
                statement.Apply(command);
                rows += await command.ExecuteNonQueryAsync(cancellationToken);
            }
            return rows;
        }, cancellationToken);
    }

    public void InitTables(params Type[] entityTypes)
    {
        using var connection = new MySqlConnection(connectionString);
        connection.Open();
        foreach (var info in entityTypes.Select(SugarEntityInfo.Get))
        {
            using var command = connection.CreateCommand();
            command.CommandText = "SELECT COLUMN_NAME FROM information_schema.COLUMNS WHERE TABLE_SCHEMA = DATABASE() AND TABLE_NAME = @table";
            command.Parameters.AddWithValue("@table", info.TableName);
            var existing = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            using (var reader = command.ExecuteReader())
                while (reader.Read()) existing.Add(reader.GetString(0));
            command.Parameters.Clear();
            if (existing.Count == 0)
            {
                var parts = info.Columns.Select(ColumnDefinition).ToList();
                if (info.Key != null) parts.Add($"PRIMARY KEY ({info.Key.Quoted})");
                parts.AddRange(info.Type.GetCustomAttributes<SugarIndexAttribute>().Select(index =>
                    $"{(index.IsUnique ? "UNIQUE " : "")}KEY `{index.IndexName.Replace("{table}", info.TableName)}` ({string.Join(", ", index.Fields.Select(f => $"`{f.Field}` {(f.Sort == OrderByType.Desc ? "DESC" : "ASC")}"))})"));
                command.CommandText = $"CREATE TABLE IF NOT EXISTS {info.Quoted} (\n  {string.Join(",\n  ", parts)}\n) ENGINE=InnoDB DEFAULT CHARSET=utf8mb4"
                    + (info.Description == null ? "" : " COMMENT " + Literal(info.Description));
                command.ExecuteNonQuery();
            }
            else
            {
                foreach (var column in info.Columns.Where(c => !existing.Contains(c.Name)))
                {
                    command.CommandText = $"ALTER TABLE {info.Quoted} ADD COLUMN {ColumnDefinition(column)}";
                    command.ExecuteNonQuery();
                }
            }
        }
    }

    /// <summary>
    /// 列定义：类型来自 ColumnDataType 或属性类型；有转换器的列与可空类型总是可空，且不设默认值
    /// </summary>
    private static string ColumnDefinition(SugarColumnInfo column)
    {
        var attribute = column.Attribute ?? new SugarColumnAttribute();
        var type = Nullable.GetUnderlyingType(column.Property.PropertyType) ?? column.Property.PropertyType;
        // Only the CLR types listed below get a column type in this stub, and any other type, such
        // as Guid or byte[], throws unless ColumnDataType is set; SqlSugar's code first also maps
        // those types.
        var sqlType = attribute.ColumnDataType ?? type switch
        {
            _ when type == typeof(int) || type.IsEnum => "INT",
            _ when type == typeof(long) => "BIGINT",
            _ when type == typeof(bool) => "TINYINT(1)",
            _ when type == typeof(DateTime) => "DATETIME(3)",
            _ when type == typeof(decimal) => $"DECIMAL(18,{attribute.DecimalDigits})",
            _ when type == typeof(double) => "DOUBLE",
            _ when type == typeof(float) => "FLOAT",
            _ when type == typeof(string) => attribute.Length is > 0 and < 4000 ? $"VARCHAR({attribute.Length})" : "TEXT",
            _ => throw new NotSupportedException($"{column.Property.DeclaringType?.Name}.{column.Name}: 不支持的列类型 {type.Name}")
        };
        var nullable = attribute.IsNullable || column.Converter != null || Nullable.GetUnderlyingType(column.Property.PropertyType) != null;
        var sql = $"{column.Quoted} {sqlType} {(nullable ? "NULL" : "NOT NULL")}";
        if (attribute.DefaultValue != null && column.Converter == null && attribute.ColumnDataType == null && !attribute.IsPrimaryKey)
            sql += " DEFAULT " + Literal(attribute.DefaultValue);
        if (attribute.ColumnDescription != null)
            sql += " COMMENT " + Literal(attribute.ColumnDescription);
        return sql;
    }

    /// <summary>
    /// 建表语句里的字面量（只来自实体特性）
    /// </summary>
    private static string Literal(string value) => "'" + value.Replace("\\", "\\\\").Replace("'", "''") + "'";
}

/// <summary>
/// 一条带参数的语句
/// </summary>
internal sealed class SqlStatement
{
    private readonly List<(string Name, object Value)> _parameters = [];

    public string Text { get; set; }

    /// <summary>
    /// 加入参数，返回参数名
    /// </summary>
    public string Add(object value)
    {
        var name = "@p" + _parameters.Count;
        _parameters.Add((name, value ?? DBNull.Value));
        return name;
    }

    public void Apply(MySqlCommand command)
    {
        command.CommandText = Text;
        command.Parameters.Clear();
        foreach (var (name, value) in _parameters) command.Parameters.AddWithValue(name, value);
    }
}
