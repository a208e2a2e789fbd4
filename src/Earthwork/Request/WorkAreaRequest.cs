using RenneVik.Request;

namespace RenneVik.Earthwork.Request;

/// <summary>
/// 作业面分页请求
/// </summary>
public class PageWorkAreaRequest : PageRequest
{
}

/// <summary>
/// 作业面列表请求
/// </summary>
public class ListWorkAreaRequest
{
}

/// <summary>
/// 作业面主键请求
/// </summary>
public class KeyWorkAreaRequest
{
    /// <summary>主键</summary>
    public long Id { get; set; }
}

/// <summary>
/// 作业面围栏请求
/// </summary>
public class SetBaseWorkAreaRequest
{
    /// <summary>主键，0 表示新增</summary>
    public long Id { get; set; }

    /// <summary>围栏多边形顶点（经度 X，纬度 Y），首尾不同时自动闭合</summary>
    public List<CoordinatePoint> FenceAreaItems { get; set; }

    /// <summary>围栏中心点</summary>
    public CoordinatePoint CenterCoordinate { get; set; }
}

/// <summary>
/// 设置作业面请求
/// </summary>
public class SetWorkAreaRequest : SetBaseWorkAreaRequest
{
    /// <summary>作业区名称</summary>
    public string Name { get; set; }

    /// <summary>地图快照</summary>
    public string Snapshot { get; set; }

    /// <summary>产品所有者 Id</summary>
    public long OwnerId { get; set; }

    /// <summary>所属项目</summary>
    public long ProjectId { get; set; }

    /// <summary>作业大区 Id</summary>
    public long AreaId { get; set; }

    /// <summary>作业大区名称</summary>
    public string AreaName { get; set; }

    /// <summary>是否禁用</summary>
    public bool IsDisabled { get; set; }

    /// <summary>是否禁用统计</summary>
    public bool IsDisabledStatistics { get; set; }

    /// <summary>备注</summary>
    public string Notes { get; set; }
}
