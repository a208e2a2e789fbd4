namespace RenneVik.Earthwork.Gps51.Response;

/// <summary>
/// 围栏操作的结果
/// </summary>
public class GeoFenceResult
{
    /// <summary>
    /// 是否成功
    /// </summary>
    public bool IsSuccessful { get; set; }
}

/// <summary>
/// 新建围栏的结果
/// </summary>
public class AddGeoFenceResult : GeoFenceResult
{
    /// <summary>
    /// 新建的围栏
    /// </summary>
    public GeoFenceRecord Record { get; set; }
}

/// <summary>
/// 平台上的围栏
/// </summary>
public class GeoFenceRecord
{
    /// <summary>
    /// 围栏编号
    /// </summary>
    public int Id { get; set; }
}
