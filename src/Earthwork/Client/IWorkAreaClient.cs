namespace RenneVik.Earthwork.Client;

/// <summary>
/// 作业面客户端
/// </summary>
public interface IWorkAreaClient
{
    /// <summary>
    /// 更新作业面的外部关联 Id（Key 为作业面 Id，Value 为 GPS 平台围栏 Id）
    /// </summary>
    Task<bool> UpdateOutIdAsync(KeyValue<long, int> item, CancellationToken cancellationToken = default);
}
