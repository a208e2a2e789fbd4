/*
 * Holds the shared enumerations. Members of the enums other than DateFilterType and Module carry a
 * [Description] with display text, which the Excel export writes in place of the member name.
 */
using System.ComponentModel;

namespace RenneVik.Enums;

/// <summary>
/// 设备状态
/// </summary>
public enum DeviceStatus
{
    [Description("离线")] Offline = 0,
    [Description("在线")] Online = 1,
    [Description("报警")] Alarm = 2
}

/// <summary>
/// 同步状态
/// </summary>
public enum SyncStatus
{
    [Description("失败")] Fail = 0,
    [Description("成功")] Success = 1
}

/// <summary>
/// 运输业务类型
/// </summary>
public enum TransportCategory
{
    /// <summary>
    /// Values are explicit and stored as numbers, so renumbering changes the meaning of saved data.
    /// </summary>
    [Description("未知")] UnKnown = 0,
    [Description("填土")] FirstHaul = 1,
    [Description("弃土")] BackHaul = 2,
    [Description("空车")] Lubrication = 3
}

/// <summary>
/// 作业面业务类型
/// </summary>
public enum WorkAreaCategory
{
    /// <summary>
    /// Values are explicit and not consecutive; keep them as they stand when adding members.
    /// </summary>
    [Description("无")] Disabled = 0,
    [Description("装土")] Bulk = 1,
    [Description("填土")] FirstHaul = 2,
    [Description("弃土")] BackHaul = 4,
    [Description("营地")] Lubrication = 9
}

/// <summary>
/// 日期筛选方式
/// </summary>
public enum DateFilterType
{
    /// <summary>
    /// These members have no [Description], so exported cells show the member name itself.
    /// </summary>
    日期筛选 = 0,
    月筛选 = 1
}

/// <summary>
/// 模块
/// </summary>
public enum Module
{
    Earthwork
}

/// <summary>
/// 错误码，描述为错误消息
/// </summary>
public enum ErrorCode
{
    /// <summary>
    /// Members have no explicit values and are numbered by position from 0, so inserting or
    /// reordering one changes the numbers of every member after it. Several members share the same
    /// message text.
    /// </summary>
    [Description("操作失败")] Error,
    [Description("参数无效")] param,
    [Description("参数无效")] params_invalid,
    [Description("记录已存在")] record_exist,
    [Description("记录不存在")] item_invalid,
    [Description("记录不存在")] not_exist_error,
    [Description("未找到结果")] NotResult,
    [Description("请求参数错误")] B0001,
    [Description("请求参数错误")] D1000,
    [Description("记录不存在")] D1002,
    [Description("数据保存失败")] D1059,
    [Description("请求参数错误")] D1400,
    [Description("请求参数错误")] D2000,
    [Description("记录不存在")] D2024,
    [Description("记录不存在")] D3000,
    [Description("没有数据")] D5000
}
