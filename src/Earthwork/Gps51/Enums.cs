namespace RenneVik.Earthwork.Gps51;

/// <summary>
/// 围栏的几何类型
/// </summary>
public enum GeometryType
{
    /// <summary>
    /// 多边形
    /// </summary>
    Polygon = 2,
}

/// <summary>
/// 围栏的用途
/// </summary>
public enum GeoFenceUsage
{
    /// <summary>
    /// 无动作，仅标记区域
    /// </summary>
    NoAction = 0,
}

/// <summary>
/// 围栏的触发事件
/// </summary>
public enum TriggerEvent
{
    /// <summary>
    /// 在区域内触发
    /// </summary>
    Inside = 1,
}

/// <summary>
/// 报警类型，按位组合（一条转发消息的 UniAlarm 可同时带多个报警）
/// </summary>
[Flags]
public enum AlarmType : long
{
    /// <summary>
    /// 震动报警
    /// </summary>
    ShockAlarm = 1L << 0,

    /// <summary>
    /// 进入标注点
    /// </summary>
    EnterLandmark = 1L << 1,

    /// <summary>
    /// 离开标注点
    /// </summary>
    ExitLandmark = 1L << 2,

    /// <summary>
    /// 进入线路
    /// </summary>
    EnterLine = 1L << 3,

    /// <summary>
    /// 返回线路
    /// </summary>
    ReturnLine = 1L << 4,

    /// <summary>
    /// 偏离线路
    /// </summary>
    ExitLine = 1L << 5,

    /// <summary>
    /// 超时停车
    /// </summary>
    OverTimePark = 1L << 6,
}

/// <summary>
/// 报警位的判断
/// </summary>
public static class AlarmTypeExtensions
{
    /// <summary>
    /// 报警组合中是否带有指定的报警
    /// </summary>
    public static bool GetAlarm(this AlarmType alarms, AlarmType type) => (alarms & type) == type;
}
