/*
 * Localized text always falls back to plain values. L.Get answers the default value, or the key
 * when that is null. Every localizer from LocalizationFactory ignores its resource type and
 * answers each key with itself, flagged as not found.
 */
using Microsoft.Extensions.Localization;

namespace RenneVik.Localization;

/// <summary>
/// 本地化字符串（项目不带资源文件：总是回答缺省值）
/// </summary>
public static class L
{
    /// <summary>
    /// 取 <paramref name="key"/> 的本地化文字；没有资源时为 <paramref name="defaultValue"/>
    /// </summary>
    public static LocalizedString Get(string key, string defaultValue) =>
        new(key, defaultValue ?? key, resourceNotFound: true);
}

/// <summary>
/// 本地化器工厂
/// </summary>
public static class LocalizationFactory
{
    /// <summary>
    /// 为 <paramref name="resourceSource"/> 创建本地化器；没有资源文件时每个键的值就是键本身
    /// </summary>
    public static IStringLocalizer Create(Type resourceSource) => new KeyStringLocalizer();

    private sealed class KeyStringLocalizer : IStringLocalizer
    {
        public LocalizedString this[string name] => new(name, name, resourceNotFound: true);

        /// <summary>
        /// The key doubles as the format string, so localizer["{0} rows", 3] gives "3 rows", and a
        /// key with unmatched braces makes string.Format throw a FormatException.
        /// </summary>
        public LocalizedString this[string name, params object[] arguments] =>
            new(name, string.Format(name, arguments), resourceNotFound: true);

        public IEnumerable<LocalizedString> GetAllStrings(bool includeParentCultures) => [];
    }
}
