/*
 * Builds one shared Newtonsoft.Json settings object whose converters read and write
 * NetTopologySuite geometries as GeoJSON, for cache and log serialization.
 */
using NetTopologySuite;
using NetTopologySuite.IO;
using Newtonsoft.Json;

namespace RenneVik;

/// <summary>
/// JSON 序列化设置
/// </summary>
public static class JsonConstant
{
    /// <summary>
    /// 缓存与日志用的 Newtonsoft.Json 设置：几何类型按 GeoJSON（带 Z）读写，忽略循环引用
    /// </summary>
    public static JsonSerializerSettings CacheSerializerSettings { get; } = CreateCacheSerializerSettings();

    static JsonSerializerSettings CreateCacheSerializerSettings()
    {
        // Ignoring reference loops avoids an exception when objects point back to each other.
        var settings = new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore };
        // SRID 4326 and dimension 3 keep Z values. Only the converters are taken from this
        // serializer.
        var geoJson = GeoJsonSerializer.Create(NtsGeometryServices.Instance.CreateGeometryFactory(4326), 3);
        foreach (var converter in geoJson.Converters)
        {
            settings.Converters.Add(converter);
        }
        return settings;
    }
}
