using RenneVik.Request;

namespace RenneVik.Earthwork.Request;

/// <summary>
/// 土方车分页请求
/// </summary>
public class PageDumpTruckRequest : PageRequest
{
}

/// <summary>
/// 土方车列表请求
/// </summary>
public class ListDumpTruckRequest
{
}

/// <summary>
/// 土方车主键请求
/// </summary>
public class KeyDumpTruckRequest
{
    /// <summary>主键</summary>
    public long Id { get; set; }
}

/// <summary>
/// 外部系统推送的土方车（无主键，按资产编号、车牌号、GPS 编号匹配已有车辆）
/// </summary>
public class ReceiveDumpTruckRequest
{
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

    /// <summary>所属所有者 Id</summary>
    public long OwnerId { get; set; }

    /// <summary>所属项目</summary>
    public long ProjectId { get; set; }

    /// <summary>备注</summary>
    public string Notes { get; set; }

    /// <summary>操作用户 Id，0 表示非用户操作</summary>
    public long UserId { get; set; }
}

/// <summary>
/// 设置土方车请求
/// </summary>
public class SetDumpTruckRequest : ReceiveDumpTruckRequest
{
    /// <summary>主键，0 表示新增</summary>
    public long Id { get; set; }

    /// <summary>是否禁用</summary>
    public bool IsDisabled { get; set; }
}
