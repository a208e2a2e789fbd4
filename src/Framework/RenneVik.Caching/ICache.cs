/*
 * Defines a JSON cache over IDistributedCache and registers it backed by Redis. Values are
 * serialized with JsonConstant.CacheSerializerSettings on store, read back with the same settings,
 * and set without expiration options. The implementation keeps no state of its own; every call
 * goes straight to the distributed cache.
 */
using Microsoft.Extensions.Caching.Distributed;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json;

namespace RenneVik.Caching;

/// <summary>
/// 缓存：值以 JSON（<see cref="JsonConstant.CacheSerializerSettings"/>）存于分布式缓存
/// </summary>
public interface ICache
{
    /// <summary>
    /// 读取缓存值，不存在时返回 default
    /// </summary>
    Task<T> RetrieveAsync<T>(string key, CancellationToken cancellationToken = default);

    /// <summary>
    /// 存储缓存值（不过期）
    /// </summary>
    Task StoreAsync<T>(string key, T value, CancellationToken cancellationToken = default);

    /// <summary>
    /// 删除缓存值，返回删除前是否存在
    /// </summary>
    Task<bool> RemoveAsync(string key, CancellationToken cancellationToken = default);

    /// <summary>
    /// 缓存值是否存在
    /// </summary>
    Task<bool> ExistAsync(string key, CancellationToken cancellationToken = default);
}

/// <summary>
/// 基于 <see cref="IDistributedCache"/> 的 <see cref="ICache"/>
/// </summary>
sealed class JsonDistributedCache(IDistributedCache cache) : ICache
{
    public async Task<T> RetrieveAsync<T>(string key, CancellationToken cancellationToken = default)
    {
        var json = await cache.GetStringAsync(key, cancellationToken);
        // A missing key gives null here, so the caller gets default(T), such as null, 0 or false,
        // which cannot be told apart from a stored default value.
        return json == null ? default : JsonConvert.DeserializeObject<T>(json, JsonConstant.CacheSerializerSettings);
    }

    public Task StoreAsync<T>(string key, T value, CancellationToken cancellationToken = default) =>
        cache.SetStringAsync(key, JsonConvert.SerializeObject(value, JsonConstant.CacheSerializerSettings), cancellationToken);

    public async Task<bool> RemoveAsync(string key, CancellationToken cancellationToken = default)
    {
        // Existence is checked first because IDistributedCache.RemoveAsync reports nothing; the
        // two calls are separate, so the key can change between them.
        var existed = await ExistAsync(key, cancellationToken);
        await cache.RemoveAsync(key, cancellationToken);
        return existed;
    }

    public async Task<bool> ExistAsync(string key, CancellationToken cancellationToken = default) =>
        await cache.GetAsync(key, cancellationToken) != null;
}

/// <summary>
/// 缓存的注册
/// </summary>
public static class CacheSetup
{
    /// <summary>
    /// 注册 Redis 分布式缓存（连接串 ConnectionStrings:Redis）与 <see cref="ICache"/>
    /// </summary>
    public static IServiceCollection AddEarthworkCache(this IServiceCollection services, IConfiguration configuration)
    {
        services.AddStackExchangeRedisCache(options => options.Configuration = configuration.GetConnectionString("Redis"));
        // A singleton fits because the class holds only the injected cache client.
        services.AddSingleton<ICache, JsonDistributedCache>();
        return services;
    }
}
