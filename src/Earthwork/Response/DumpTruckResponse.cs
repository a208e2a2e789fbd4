using RenneVik.Enums;

namespace RenneVik.Earthwork.Response;

/// <summary>
/// 土方车列表项
/// </summary>
public class DumpTruckItemResponse
{
    /// <summary>主键</summary>
    public long Id { get; set; }

    /// <summary>土方车牌号</summary>
    public string Number { get; set; }

    /// <summary>土方车照片</summary>
    public string Photo { get; set; }

    /// <summary>资产编号</summary>
    public string AssetNo { get; set; }

    /// <summary>GPS编号</summary>
    public string GpsNo { get; set; }

    /// <summary>车辆容积（立方）</summary>
    public decimal CargoCapacity { get; set; }

    /// <summary>状态</summary>
    public DeviceStatus State { get; set; }

    /// <summary>当前位置</summary>
    public string CurrentAddress { get; set; }

    /// <summary>速度</summary>
    public double Speed { get; set; }

    /// <summary>当前坐标 [经度,纬度]</summary>
    public string CurrentPosition { get; set; }

    /// <summary>当前油液（L）</summary>
    public decimal CurrentTotaloil { get; set; }

    /// <summary>行驶里程/米</summary>
    public double Totaldistance { get; set; }

    /// <summary>点火时长/毫秒数</summary>
    public long Totalacc { get; set; }

    /// <summary>所属所有者 Id</summary>
    public long OwnerId { get; set; }

    /// <summary>所属项目</summary>
    public long ProjectId { get; set; }

    /// <summary>是否禁用</summary>
    public bool IsDisabled { get; set; }

    /// <summary>备注</summary>
    public string Notes { get; set; }

    /// <summary>是否删除</summary>
    public bool IsDeleted { get; set; }

    /// <summary>创建人</summary>
    public long CreateBy { get; set; }

    /// <summary>创建日期</summary>
    public DateTime CreateTime { get; set; }

    /// <summary>修改人</summary>
    public long ModifyBy { get; set; }

    /// <summary>修改时间</summary>
    public DateTime ModifyTime { get; set; }
}

/// <summary>
/// 土方车详情
/// </summary>
public class DumpTruckResponse : DumpTruckItemResponse
{
}

/// <summary>
/// 待解析里程的设备
/// </summary>
public class AnalyzeMileageDetailResponse
{
    /// <summary>土方车 Id</summary>
    public long Id { get; set; }

    /// <summary>GPS编号</summary>
    public string GpsNo { get; set; }

    /// <summary>开始时间</summary>
    public DateTime BeginDate { get; set; }

    /// <summary>结束时间</summary>
    public DateTime EndDate { get; set; }
}
