/*
 * Provides emptiness checks and number conversions. HasVal decides by the runtime type of the
 * value, and IsEmpty is its negation.
 */
using System.Collections;
using System.Data.SqlTypes;

namespace RenneVik;

/// <summary>
/// 通用值判断与转换扩展方法
/// </summary>
public static class ObjectExtensions
{
    /// <summary>
    /// 是否有值：null、空字符串、空集合、等于默认值的结构体，以及不晚于 SqlDateTime.MinValue 的时间均视为无值
    /// </summary>
    public static bool HasVal<T>(this T value)
    {
        switch (value)
        {
            case null:
                return false;
            case string s:
                return s.Length > 0;
            case DateTime dt:
                // Dates at or before SqlDateTime.MinValue, including default(DateTime), count as
                // empty.
                return dt > SqlDateTime.MinValue.Value;
            // ICollection gives Count without enumerating. Other sequences are probed with one
            // MoveNext, which may start a lazy query.
            case ICollection c:
                return c.Count > 0;
            case IEnumerable e:
                var enumerator = e.GetEnumerator();
                try { return enumerator.MoveNext(); }
                finally { (enumerator as IDisposable)?.Dispose(); }
        }
        // Reached for all other types: a non-null reference type counts as a value. A value type
        // counts unless it equals default, so 0 or Guid.Empty give false. A boxed 0 passed with
        // T=object counts, because object is not a value type.
        return !typeof(T).IsValueType || !EqualityComparer<T>.Default.Equals(value, default);
    }

    /// <summary>
    /// 是否为空，与 <see cref="HasVal{T}(T)"/> 相反
    /// </summary>
    public static bool IsEmpty<T>(this T value) => !value.HasVal();

    /// <summary>
    /// 字符串是否为整数
    /// </summary>
    public static bool IsNumeric(this string value) => long.TryParse(value, out _);

    /// <summary>
    /// 字符串转长整数，无法转换时为 0
    /// </summary>
    public static long ToLong(this string value) => long.TryParse(value, out var result) ? result : 0L;

    /// <summary>
    /// 浮点数截断为长整数
    /// </summary>
    public static long ToLong(this double value) => (long)value;
}
