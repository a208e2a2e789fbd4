/*
 * Holds the Mapster rules for earthwork requests. Register must run on the config before these
 * types are adapted.
 */
using Mapster;
using NetTopologySuite.Geometries;
using RenneVik.Earthwork.DataEntity;
using RenneVik.Earthwork.Request;

namespace RenneVik.Earthwork.Service;

/// <summary>
/// 土方模块的 Mapster 映射配置，启动时应用到 TypeAdapterConfig.GlobalSettings
/// </summary>
public static class EarthworkMapping
{
    /// <summary>
    /// 注册映射：作业面请求的围栏坐标转 FenceArea/Center，土方车请求的用户写入创建人/修改人
    /// </summary>
    public static void Register(TypeAdapterConfig config)
    {
        // NTS 几何没有无参构造函数，同类型映射直接引用原对象
        config.NewConfig<Polygon, Polygon>().MapWith(src => src);
        config.NewConfig<Point, Point>().MapWith(src => src);
        config.NewConfig<LineString, LineString>().MapWith(src => src);

        // An open ring of fence points is closed by ToGeoPolygon. Both timestamps take the current
        // local time whenever this mapping runs.
        config.NewConfig<SetWorkAreaRequest, WorkArea>()
            .Map(dest => dest.FenceArea, src => src.FenceAreaItems.ToGeoPolygon())
            .Map(dest => dest.Center, src => src.CenterCoordinate.ToGeoPoint())
            .Map(dest => dest.CreateTime, src => DateTime.Now)
            .Map(dest => dest.ModifyTime, src => DateTime.Now);

        // UserId fills both creator and modifier, so a 0 (non-user operation) is stored in both.
        config.NewConfig<SetDumpTruckRequest, DumpTruck>()
            .Map(dest => dest.CreateBy, src => src.UserId)
            .Map(dest => dest.ModifyBy, src => src.UserId)
            .Map(dest => dest.CreateTime, src => DateTime.Now)
            .Map(dest => dest.ModifyTime, src => DateTime.Now);
    }
}
