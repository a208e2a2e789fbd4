using Microsoft.Extensions.DependencyInjection;
using RenneVik.Request;

namespace RenneVik.CAP;

/// <summary>
/// 消息中心：在调用方指定的主题上回发同步结果
/// </summary>
public static class MessageCenter
{
    static IServiceProvider _provider;

    /// <summary>
    /// 设置发布时使用的根服务容器（程序启动时由 <see cref="CapSetup.AddEarthworkCap"/> 注册的后台服务调用）
    /// </summary>
    internal static void Initialize(IServiceProvider provider) => _provider = provider;

    /// <summary>
    /// 在以 <paramref name="eventId"/> 命名的主题上发布同步结果
    /// </summary>
    /// <param name="eventId">结果主题，即同步请求的 ResultEventId</param>
    /// <param name="result">同步结果</param>
    /// <param name="cancellationToken">取消令牌</param>
    public static Task PublishSyncResultAsync(this string eventId, SyncResultRequest result, CancellationToken cancellationToken = default)
    {
        var provider = _provider ?? throw new InvalidOperationException($"{nameof(MessageCenter)} is used before the host has started ({nameof(CapSetup.AddEarthworkCap)} initialises it).");
        return provider.GetRequiredService<DotNetCore.CAP.ICapPublisher>().PublishAsync(eventId, result, cancellationToken: cancellationToken);
    }
}
