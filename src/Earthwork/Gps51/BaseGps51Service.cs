using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using RenneVik.CAP;
using RenneVik.Earthwork.Gps51.Request;

namespace RenneVik.Earthwork.Gps51;

/// <summary>
/// 接收 GPS 平台转发的位置消息，转交 CAP 主题 RenneVik.Earthwork.DumpTruck:Gps51Forward 处理
/// </summary>
public abstract class BaseGps51Service(IServiceProvider provider)
{
    /// <summary>
    /// 转发消息的 CAP 主题
    /// </summary>
    private const string ForwardTopic = "RenneVik.Earthwork.DumpTruck:Gps51Forward";

    /// <summary>
    /// 接收一条转发的位置消息；已转交时为 true
    /// </summary>
    [HttpPost]
    public async Task<bool> ForwardAsync([FromBody] ForwardMessageRequest request, CancellationToken cancellationToken = default)
    {
        if (request is null)
        {
            return false;
        }
        await provider.GetRequiredService<ICapPublisher>().PublishAsync(ForwardTopic, request, cancellationToken: cancellationToken).ConfigureAwait(false);
        return true;
    }
}
