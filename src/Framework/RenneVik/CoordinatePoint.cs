namespace RenneVik;

/// <summary>
/// 坐标点（经度 X，纬度 Y，高度 Z，度量 M）
/// </summary>
public class CoordinatePoint
{
    public double X { get; set; }

    public double Y { get; set; }

    public double Z { get; set; } = double.NaN;

    public double M { get; set; } = double.NaN;
}
