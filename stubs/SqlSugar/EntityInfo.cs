// Stand-in for the SqlSugar ORM (not served): how an entity maps to its table and its values to and from MariaDB.
using System.Collections.Concurrent;
using System.Linq.Expressions;
using System.Reflection;

namespace SqlSugar;

/// <summary>
/// 一列：同名属性、列特性与值转换
/// </summary>
internal sealed class SugarColumnInfo
{
    public PropertyInfo Property { get; init; }

    public SugarColumnAttribute Attribute { get; init; }

    public ISugarDataConverter Converter { get; init; }

    /// <summary>
    /// The column name is always the property name, since this stub's SugarColumn has no
    /// ColumnName; SqlSugar also lets SugarColumn map a property to a column with another name.
    /// </summary>
    public string Name => Property.Name;

    public string Quoted => $"`{Name}`";

    public string SelectSql => Converter == null ? Quoted : string.Format(Converter.ColumnFormat, Quoted) + " AS " + Quoted;

    public string ParameterSql(string parameter) => Converter == null ? parameter : string.Format(Converter.ParameterFormat, parameter);

    public object ToDb(object value) => value switch
    {
        null => DBNull.Value,
        _ when Converter != null => Converter.ParameterConverter(value) ?? DBNull.Value,
        Enum => Convert.ToInt32(value),
        _ => value
    };

    public object FromDb(object value)
    {
        if (value is DBNull or null) return null;
        var type = Nullable.GetUnderlyingType(Property.PropertyType) ?? Property.PropertyType;
        if (Converter != null) return Converter.QueryConverter(value, type);
        if (type.IsEnum) return Enum.ToObject(type, Convert.ToInt64(value));
        return type.IsInstanceOfType(value) ? value : Convert.ChangeType(value, type);
    }
}

/// <summary>
/// 实体的表信息
/// </summary>
internal sealed class SugarEntityInfo
{
    private static readonly ConcurrentDictionary<Type, SugarEntityInfo> Cache = new();

    public Type Type { get; private init; }

    public string TableName { get; private init; }

    public string Quoted => $"`{TableName}`";

    public string Description { get; private init; }

    /// <summary>
    /// 可写且不是导航的属性，主键在前
    /// </summary>
    public List<SugarColumnInfo> Columns { get; private init; }

    public SugarColumnInfo Key { get; private init; }

    public static SugarEntityInfo Get(Type type) => Cache.GetOrAdd(type, t =>
    {
        var table = t.GetCustomAttribute<SugarTableAttribute>();
        var columns = t.GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(p => p.CanWrite && p.GetIndexParameters().Length == 0 && !p.IsDefined(typeof(NavigateAttribute)))
            .Select(p => p.GetCustomAttribute<SugarColumnAttribute>() is var a && a?.SqlParameterDbType != null
                ? new SugarColumnInfo { Property = p, Attribute = a, Converter = (ISugarDataConverter)Activator.CreateInstance(a.SqlParameterDbType) }
                : new SugarColumnInfo { Property = p, Attribute = a })
            .OrderByDescending(c => c.Attribute?.IsPrimaryKey == true)
            .ToList();
        return new SugarEntityInfo
        {
            Type = t,
            TableName = table?.TableName ?? t.Name,
            Description = table?.TableDescription,
            Columns = columns,
            Key = columns.FirstOrDefault(c => c.Attribute?.IsPrimaryKey == true) ?? columns.FirstOrDefault(c => c.Name == "Id")
        };
    });

    public SugarColumnInfo Column(string name) => Columns.FirstOrDefault(c => c.Name == name);

    /// <summary>
    /// 表达式里选中的列名：it => it.Col 或 it => new { it.A, it.B }
    /// </summary>
    public static string[] MemberNames(LambdaExpression expression) => Strip(expression.Body) switch
    {
        MemberExpression m => [m.Member.Name],
        NewExpression n => n.Arguments.Select(a => ((MemberExpression)Strip(a)).Member.Name).ToArray(),
        var e => throw new NotSupportedException($"不支持的列表达式：{e}")
    };

    public static Expression Strip(Expression e) => e is UnaryExpression { NodeType: ExpressionType.Convert or ExpressionType.ConvertChecked } u ? Strip(u.Operand) : e;

    /// <summary>
    /// 求值不含参数的表达式
    /// </summary>
    public static object Evaluate(Expression e) => Expression.Lambda<Func<object>>(Expression.Convert(e, typeof(object))).Compile()();
}
