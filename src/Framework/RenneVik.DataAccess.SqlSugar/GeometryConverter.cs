using NetTopologySuite.Geometries;
using NetTopologySuite.IO;
using SqlSugar;

namespace RenneVik.DataAccess.SqlSugar;

/// <summary>
/// NTS 几何与 MariaDB 几何列（polygon、point、linestring）之间的转换：以二维 WKB 读写
/// </summary>
public sealed class GeometryConverter : ISugarDataConverter
{
    /// <inheritdoc />
    public string ParameterFormat => "ST_GeomFromWKB({0})";

    /// <inheritdoc />
    public string ColumnFormat => "ST_AsBinary({0})";

    /// <inheritdoc />
    public object ParameterConverter(object value) =>
        value is Geometry geometry ? new WKBWriter(ByteOrder.LittleEndian, false, false, false).Write(geometry) : null;

    /// <inheritdoc />
    public object QueryConverter(object value, Type propertyType) =>
        value is byte[] bytes ? new WKBReader().Read(bytes) : null;
}
