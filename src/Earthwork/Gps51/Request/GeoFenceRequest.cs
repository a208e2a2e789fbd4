using NetTopologySuite.Geometries;

namespace RenneVik.Earthwork.Gps51.Request;

/// <summary>
/// 新建围栏
/// </summary>
public class AddGeoFenceRequest
{
    /// <summary>
    /// 名称
    /// </summary>
    public string Name { get; set; }

    /// <summary>
    /// 平台上的围栏分类
    /// </summary>
    public int CategoryId { get; set; }

    /// <summary>
    /// 几何类型
    /// </summary>
    public GeometryType Type { get; set; }

    /// <summary>
    /// 用途
    /// </summary>
    public GeoFenceUsage UseAs { get; set; }

    /// <summary>
    /// 触发事件
    /// </summary>
    public TriggerEvent TriggerEvent { get; set; }

    /// <summary>
    /// 边界点，每个为 [经度, 纬度]
    /// </summary>
    public List<double[]> Points { get; set; } = [];

    /// <summary>
    /// 以多边形的外环设置边界点；无多边形时为空
    /// </summary>
    public void SetPoints(Polygon polygon)
    {
        Points = polygon?.ExteriorRing.Coordinates.Select(c => new[] { c.X, c.Y }).ToList() ?? [];
    }
}

/// <summary>
/// 修改围栏
/// </summary>
public class EditGeoFenceRequest : AddGeoFenceRequest
{
    /// <summary>
    /// 平台上的围栏编号
    /// </summary>
    public int Id { get; set; }
}
