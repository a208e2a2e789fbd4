// Stand-in for the SqlSugar ORM (not served): the mapping attributes, enums and small helper types the entities and services use.
namespace SqlSugar;

/// <summary>
/// 实体对应的表
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public sealed class SugarTableAttribute(string tableName, string tableDescription = null) : Attribute
{
    public string TableName { get; } = tableName;

    public string TableDescription { get; } = tableDescription;
}

/// <summary>
/// 属性对应的列；列名即属性名
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public sealed class SugarColumnAttribute : Attribute
{
    public string ColumnDescription { get; set; }

    public bool IsPrimaryKey { get; set; }

    /// <summary>
    /// 字符串长度；不填或不小于 4000 时为 TEXT
    /// </summary>
    public int Length { get; set; }

    public int DecimalDigits { get; set; }

    /// <summary>
    /// 建表时的列默认值（插入时值为 null 的列取此默认值）
    /// </summary>
    public string DefaultValue { get; set; }

    public bool IsNullable { get; set; }

    /// <summary>
    /// 只在插入时写入，更新从不写入
    /// </summary>
    public bool IsOnlyIgnoreUpdate { get; set; }

    /// <summary>
    /// 列的数据库类型（如 polygon），不填时由属性类型决定
    /// </summary>
    public string ColumnDataType { get; set; }

    /// <summary>
    /// 值转换器类型，须实现 <see cref="ISugarDataConverter"/>
    /// </summary>
    public Type SqlParameterDbType { get; set; }
}

/// <summary>
/// 表索引；名称中的 "{table}" 替换为表名
/// </summary>
[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
public sealed class SugarIndexAttribute(string indexName, string fieldName1, OrderByType sortType1, string fieldName2, OrderByType sortType2,
    string fieldName3, OrderByType sortType3, bool isUnique = false) : Attribute
{
    public string IndexName { get; } = indexName;

    public (string Field, OrderByType Sort)[] Fields { get; } = [(fieldName1, sortType1), (fieldName2, sortType2), (fieldName3, sortType3)];

    public bool IsUnique { get; } = isUnique;
}

/// <summary>
/// 导航属性（不映射为列，由 Includes 填充）
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public sealed class NavigateAttribute(NavigateType navigateType, string name, string name2 = null) : Attribute
{
    public NavigateType NavigateType { get; } = navigateType;

    /// <summary>
    /// 子表中关联本表的属性名
    /// </summary>
    public string Name { get; } = name;

    /// <summary>
    /// 本表中被关联的属性名，不填为主键
    /// </summary>
    public string Name2 { get; } = name2;
}

/// <summary>
/// 排序方向
/// </summary>
public enum OrderByType
{
    Asc = 0,
    Desc = 1
}

/// <summary>
/// 导航类型
/// </summary>
public enum NavigateType
{
    OneToMany = 1
}

/// <summary>
/// 列值转换器：SugarColumn.SqlParameterDbType 指定的类型实现它
/// </summary>
public interface ISugarDataConverter
{
    /// <summary>
    /// 写入时包住参数名的 SQL，{0} 为参数名，如 ST_GeomFromWKB({0})
    /// </summary>
    string ParameterFormat { get; }

    /// <summary>
    /// 读取时包住列名的 SQL，{0} 为列名，如 ST_AsBinary({0})
    /// </summary>
    string ColumnFormat { get; }

    /// <summary>
    /// 属性值转参数值（属性值不为 null）
    /// </summary>
    object ParameterConverter(object value);

    /// <summary>
    /// 列值转属性值（列值不为 DBNull）
    /// </summary>
    object QueryConverter(object value, Type propertyType);
}

/// <summary>
/// 可在查询表达式中使用的函数（在内存中求值）
/// </summary>
public static class SqlFunc
{
    public static bool IsNullOrEmpty(object value) => value is null || value is string s && s.Length == 0;
}

/// <summary>
/// 异步方法的输出参数，如分页总数
/// </summary>
public sealed class RefAsync<T>
{
    public T Value { get; set; }

    public static implicit operator RefAsync<T>(T value) => new() { Value = value };

    public static implicit operator T(RefAsync<T> value) => value.Value;

    public override string ToString() => Value?.ToString();
}

/// <summary>
/// 主键生成：按时间递增且进程内唯一的长整数
/// </summary>
public static class SugarKeys
{
    private static readonly object Lock = new();
    private static readonly long Node = Random.Shared.Next(1024);
    private static long _last;

    public static long NextId()
    {
        lock (Lock)
        {
            var ms = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() - 1577836800000L; // 2020-01-01
            return _last = Math.Max(_last + 1, (ms << 22) | (Node << 12));
        }
    }
}
