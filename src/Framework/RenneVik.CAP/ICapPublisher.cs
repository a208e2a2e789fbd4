namespace RenneVik.CAP;

/// <summary>
/// 消息发布者：交给 CAP 自己的发布者发布
/// </summary>
public interface ICapPublisher
{
    /// <summary>
    /// 发布消息到指定主题
    /// </summary>
    /// <param name="name">主题名称</param>
    /// <param name="value">消息内容，序列化为 JSON</param>
    /// <param name="callbackName">订阅者处理后回发结果的主题</param>
    /// <param name="cancellationToken">取消令牌</param>
    Task PublishAsync<T>(string name, T value, string callbackName = null, CancellationToken cancellationToken = default);
}

/// <summary>
/// 基于 CAP 发布者的 <see cref="ICapPublisher"/>
/// </summary>
sealed class CapPublisher(DotNetCore.CAP.ICapPublisher publisher) : ICapPublisher
{
    public Task PublishAsync<T>(string name, T value, string callbackName = null, CancellationToken cancellationToken = default) =>
        publisher.PublishAsync(name, value, callbackName, cancellationToken);
}
