using System.Reflection;
using DotNetCore.CAP;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Hosting;
using NetTopologySuite.IO.Converters;
using Stubs.CapRedis;

namespace RenneVik.CAP;

/// <summary>
/// CAP 的注册：PostgreSQL 存储消息，Redis Streams 传输消息
/// </summary>
public static class CapSetup
{
    /// <summary>
    /// 注册 CAP（存储连接串 ConnectionStrings:Cap，传输连接串 ConnectionStrings:Redis）、
    /// 程序集中每个订阅者类、<see cref="ICapPublisher"/> 与 <see cref="MessageCenter"/>。
    /// 消息 JSON 带 NTS 的 GeoJSON 转换器，几何类型可以收发。
    /// </summary>
    public static IServiceCollection AddEarthworkCap(this IServiceCollection services, IConfiguration configuration, params Assembly[] subscriberAssemblies)
    {
        // CAP finds [CapSubscribe] methods on the registered services that implement ICapSubscribe.
        var subscribers = subscriberAssemblies.SelectMany(a => a.GetTypes())
            .Where(t => t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters && typeof(ICapSubscribe).IsAssignableFrom(t));
        foreach (var subscriber in subscribers)
        {
            services.TryAddTransient(subscriber);
        }

        services.AddCap(options =>
        {
            options.UsePostgreSql(configuration.GetConnectionString("Cap"));
            options.UseRedisStreams(configuration.GetConnectionString("Redis"));
            options.JsonSerializerOptions.Converters.Add(new GeoJsonConverterFactory());
            // CoordinatePoint leaves Z and M as NaN (a 2D point): CAP stores received messages as JSON, so allow it.
            options.JsonSerializerOptions.NumberHandling = System.Text.Json.Serialization.JsonNumberHandling.AllowNamedFloatingPointLiterals;
        });
        services.AddSingleton<ICapPublisher, CapPublisher>();
        services.AddHostedService<MessageCenterStarter>();
        return services;
    }

    /// <summary>
    /// 程序启动时把根服务容器交给 <see cref="MessageCenter"/>
    /// </summary>
    sealed class MessageCenterStarter(IServiceProvider provider) : IHostedService
    {
        public Task StartAsync(CancellationToken cancellationToken)
        {
            MessageCenter.Initialize(provider);
            return Task.CompletedTask;
        }

        public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
    }
}
