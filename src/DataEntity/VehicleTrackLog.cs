using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Furion.DatabaseAccessor;
using SqlSugar;

using RenneVik;
using RenneVik.Attributes;

namespace RenneVik.Earthwork.DataEntity;

/// <summary>
/// 车辆行驶轨迹数据模型实体类
/// </summary>
[Serializable]
[SugarTable("VehicleTrackLog", "车辆行驶轨迹表")]
[Table("VehicleTrackLog")]
[SysTable]
[Description("车辆行驶轨迹数据模型实体类")]
[DisplayName("车辆行驶轨迹数据模型实体类")]
public class VehicleTrackLog : IDataEntity
{
    /// <summary>
    /// 主键
    /// </summary>
    [Key]
    [Required]
    [Display(Name = "主键")]
    [DisplayName("主键")]
    [SugarColumn(ColumnDescription = "主键", IsPrimaryKey = true)]
    public virtual long Id { get; set; } = default!;

    /// <summary>
    /// 设备序列号
    /// </summary>
    [Display(Name = "设备序列号")]
    [DisplayName("设备序列号")]
    [SugarColumn(Length = 192, ColumnDescription = "设备序列号", DefaultValue = "")]
    [MaxLength(192)]
    public virtual string DeviceId { get; set; } = default!;

    /// <summary>
    /// 综合计算后位置更新时间
    /// </summary>
    [Display(Name = "综合计算后位置更新时间")]
    [DisplayName("综合计算后位置更新时间")]
    [SugarColumn(ColumnDescription = "综合计算后位置更新时间", DefaultValue = "0")]
    public virtual long UpdateTime { get; set; } = default!;

    /// <summary>
    /// 计算出来的纬度
    /// </summary>
    [Display(Name = "计算出来的纬度")]
    [DisplayName("计算出来的纬度")]
    [SugarColumn(ColumnDescription = "计算出来的纬度", DefaultValue = "0")]
    public virtual double Callat { get; set; } = default!;

    /// <summary>
    /// 计算出来的经度
    /// </summary>
    [Display(Name = "计算出来的经度")]
    [DisplayName("计算出来的经度")]
    [SugarColumn(ColumnDescription = "计算出来的经度", DefaultValue = "0")]
    public virtual double Callon { get; set; } = default!;

    /// <summary>
    /// 速度
    /// </summary>
    [Display(Name = "速度")]
    [DisplayName("速度")]
    [SugarColumn(ColumnDescription = "速度（米/时）", DefaultValue = "0")]
    public virtual double Speed { get; set; } = default!;

    /// <summary>
    /// 油量1
    /// </summary>
    [Display(Name = "油量1")]
    [DisplayName("油量1")]
    [SugarColumn(ColumnDescription = "油量1", DefaultValue = "0")]
    public virtual int Ad0 { get; set; } = default!;

    /// <summary>
    /// 油量2
    /// </summary>
    [Display(Name = "油量2")]
    [DisplayName("油量2")]
    [SugarColumn(ColumnDescription = "油量2", DefaultValue = "0")]
    public virtual int Ad1 { get; set; } = default!;
}
