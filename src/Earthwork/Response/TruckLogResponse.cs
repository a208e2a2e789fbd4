namespace RenneVik.Earthwork.Response;

/// <summary>
/// 土方车工作日志列表项
/// </summary>
public class TruckLogItemResponse
{
    /// <summary>主键</summary>
    public long Id { get; set; }

    /// <summary>土方车 Id</summary>
    public long TruckId { get; set; }

    /// <summary>进入时间</summary>
    public DateTime InTime { get; set; }

    /// <summary>离开时间</summary>
    public DateTime OutTime { get; set; }

    /// <summary>区域 Id</summary>
    public long AreaId { get; set; }

    /// <summary>是否有效</summary>
    public bool IsValid { get; set; }

    /// <summary>所属所有者 Id</summary>
    public long OwnerId { get; set; }

    /// <summary>所属项目</summary>
    public long ProjectId { get; set; }

    /// <summary>备注</summary>
    public string Notes { get; set; }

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
/// 土方车工作日志
/// </summary>
public class TruckLogResponse : TruckLogItemResponse
{
    /// <summary>更新方式：0 新增，1 只更新进入时间，2 更新离开时间与有效性</summary>
    public int UpdateType { get; set; }
}
