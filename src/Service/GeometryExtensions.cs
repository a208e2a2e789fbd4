/*
 * Converts NetTopologySuite geometries into CoordinatePoint values, copying X, Y, Z and M from
 * each coordinate as given. One method maps all of a geometry's vertices and the other maps only
 * its single representative coordinate.
 */
using NetTopologySuite.Geometries;


namespace RenneVik.Earthwork.Service;

/// <summary>
/// 几何图形扩展方法
/// </summary>
internal static class GeometryExtensions
{
    /// <summary>
    /// 几何图形转坐标点集合
    /// </summary>
    /// <param name="geometry"></param>
    /// <returns></returns>
    /// <exception cref="ArgumentNullException"></exception>
    internal static IEnumerable<CoordinatePoint> ToCoordinatePointItems(this Geometry geometry)
    {
        if (geometry == null)
        {
            throw new ArgumentNullException(nameof(geometry), "Geometry cannot be null.");
        }
        // Select is lazy, so points are built only when enumerated; a LineString with 3 vertices
        // yields 3 points in vertex order.
        return geometry.Coordinates.Select(s => new CoordinatePoint
        {
            X = s.X,
            Y = s.Y,
            Z = s.Z,
            M = s.M
        });
    }

    /// <summary>
    /// 几何图形转坐标点
    /// </summary>
    /// <param name="geometry"></param>
    /// <returns></returns>
    /// <exception cref="ArgumentNullException"></exception>
    internal static CoordinatePoint ToCoordinatePoint(this Geometry geometry)
    {
        if (geometry == null)
        {
            throw new ArgumentNullException(nameof(geometry), "Geometry cannot be null.");
        }
        // Only the single vertex that Geometry.Coordinate returns is copied, and the geometry's
        // other vertices are ignored.
        var c = geometry.Coordinate;
        return new CoordinatePoint
        {
            X = c.X,
            Y = c.Y,
            Z = c.Z,
            M = c.M
        };
    }
}
