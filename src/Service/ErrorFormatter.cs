/*
 * Looks up localized error text by key through a localizer created for ErrorFormatter, returning a
 * caller-supplied default when the resource is absent.
 */
using Microsoft.Extensions.Localization;

using RenneVik.Localization;

namespace RenneVik.Earthwork.Service
{
    public partial class ErrorFormatter
    {
        /// <summary>
        /// 获取字符串资源
        /// </summary>
        /// <param name="key"></param>
        /// <param name="defaultValue"></param>
        /// <returns></returns>
        public static string GetString(string key, string defaultValue = null)
        {
            IStringLocalizer stringLocalizer = LocalizationFactory.Create(typeof(ErrorFormatter));
            // A missing resource comes back with its key as its value, so a match is treated as
            // not found and defaultValue is returned.
            if (stringLocalizer[key].Value == key)
            {
                return defaultValue;
            }
            return stringLocalizer[key]?.Value;
        }
    }
}
