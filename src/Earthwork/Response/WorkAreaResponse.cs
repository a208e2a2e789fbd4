using NetTopologySuite.Geometries;

namespace RenneVik.Earthwork.Response;

/// <summary>
/// 作业面列表项
/// </summary>
public class WorkAreaItemResponse
{
    /// <summary>主键</summary>
    public long Id { get; set; }

    /// <summary>作业区名称</summary>
    public string Name { get; set; }

    /// <summary>电子围栏</summary>
    public Polygon FenceArea { get; set; }

    /// <summary>电子围栏中心点</summary>
    public Point Center { get; set; }

    /// <summary>地图快照</summary>
    public string Snapshot { get; set; }

    /// <summary>外部 Id（GPS 平台围栏 Id）</summary>
    public int OutId { get; set; }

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

    /// <summary>是否删除</summary>
    public bool IsDeleted { get; set; }

    /// <summary>创建人</summary>
    public long CreateBy { get; set; }

    /// <summary>创建时间</summary>
    public DateTime CreateTime { get; set; }

    /// <summary>修改人</summary>
    public long ModifyBy { get; set; }

    /// <summary>修改时间</summary>
    public DateTime ModifyTime { get; set; }
}

/// <summary>
/// 作业面
/// </summary>
public class WorkAreaResponse : WorkAreaItemResponse
{
}
