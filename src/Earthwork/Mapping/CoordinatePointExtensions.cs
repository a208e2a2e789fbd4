/*
 * Turns request coordinate points into NetTopologySuite geometries from the default factory,
 * reading X and Y as the two coordinates.
 */
using NetTopologySuite.Geometries;

namespace RenneVik.Earthwork.Service;

/// <summary>
/// 坐标点转几何图形扩展方法
/// </summary>
public static class CoordinatePointExtensions
{
    /// <summary>
    /// 坐标点集合转多边形（二维，首尾不同时自动闭合）；null 或空集合得到 null
    /// </summary>
    /// <exception cref="ArgumentException">闭合后不足 4 个点</exception>
    public static Polygon ToGeoPolygon(this IEnumerable<CoordinatePoint> items)
    {
        var coordinates = items?.Select(p => new Coordinate(p.X, p.Y)).ToList();
        if (coordinates.IsEmpty())
            return null;
        // Closes the ring: for example, A,B,C becomes A,B,C,A. A copy is added so the last vertex
        // is not the same object as the first.
        if (!coordinates[0].Equals2D(coordinates[^1]))
            coordinates.Add(coordinates[0].Copy());
        // CreatePolygon throws if the closed ring has fewer than four points.
        return GeometryFactory.Default.CreatePolygon([.. coordinates]);
    }

    /// <summary>
    /// 坐标点转二维点；null 得到 null
    /// </summary>
    public static Point ToGeoPoint(this CoordinatePoint point)
    {
        return point == null ? null : GeometryFactory.Default.CreatePoint(new Coordinate(point.X, point.Y));
    }
}
