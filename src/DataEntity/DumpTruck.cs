using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Furion.DatabaseAccessor;
using SqlSugar;

using RenneVik;
using RenneVik.Attributes;
using RenneVik.DataAccess.SqlSugar;
using RenneVik.Enums;

namespace RenneVik.Earthwork.DataEntity;

/// <summary>
/// 土方车数据模型实体类
/// </summary>
[Serializable]
[SugarTable("DumpTruck", "土方车表")]
[Table("DumpTruck")]
[SysTable]
[Description("土方车数据模型实体类")]
[DisplayName("土方车数据模型实体类")]
public class DumpTruck : EntityBaseDeleted, IDataEntity
{
    /// <summary>
    /// 主键
    /// </summary>
    [Key]
    [Required]
    [Display(Name = "主键")]
    [DisplayName("主键")]
    [SugarColumn(ColumnDescription = "主键", IsPrimaryKey = true)]
    public override long Id { get; set; }

    /// <summary>
    /// 土方车牌号
    /// </summary>
    [Display(Name = "土方车牌号")]
    [DisplayName("土方车牌号")]
    [SugarColumn(Length = 48, ColumnDescription = "土方车牌号", DefaultValue = "")]
    [MaxLength(48)]
    public virtual string Number { get; set; } = default!;

    /// <summary>
    /// 土方车照片
    /// </summary>
    [Display(Name = "土方车照片")]
    [DisplayName("土方车照片")]
    [SugarColumn(Length = 768, ColumnDescription = "土方车照片", DefaultValue = "")]
    [MaxLength(768)]
    public virtual string Photo { get; set; } = default!;

    /// <summary>
    /// 资产编号
    /// </summary>
    [Display(Name = "资产编号")]
    [DisplayName("资产编号")]
    [SugarColumn(Length = 192, ColumnDescription = "资产编号", DefaultValue = "")]
    [MaxLength(192)]
    public virtual string AssetNo { get; set; } = default!;

    /// <summary>
    /// GPS编号
    /// </summary>
    [Display(Name = "GPS编号")]
    [DisplayName("GPS编号")]
    [SugarColumn(Length = 192, ColumnDescription = "GPS编号", DefaultValue = "")]
    [MaxLength(192)]
    public virtual string GpsNo { get; set; } = default!;

    /// <summary>
    /// 车辆容积
    /// </summary>
    [Display(Name = "车辆容积")]
    [DisplayName("车辆容积")]
    [SugarColumn(DecimalDigits = 2, ColumnDescription = "车辆容积（立方）", DefaultValue = "0.00")]
    public virtual decimal CargoCapacity { get; set; } = default!;

    /// <summary>
    /// 状态
    /// </summary>
    [Display(Name = "状态")]
    [DisplayName("状态")]
    [SugarColumn(ColumnDescription = "状态（根据第三方API状态定义）", DefaultValue = "0")]
    public virtual DeviceStatus State { get; set; } = default!;

    /// <summary>
    /// 当前位置
    /// </summary>
    [Display(Name = "当前位置")]
    [DisplayName("当前位置")]
    [SugarColumn(Length = 768, ColumnDescription = "当前位置", DefaultValue = "")]
    [MaxLength(768)]
    public virtual string CurrentAddress { get; set; } = default!;

    /// <summary>
    /// 速度
    /// </summary>
    [Display(Name = "速度")]
    [DisplayName("速度")]
    [SugarColumn(ColumnDescription = "速度(米/小时)", DefaultValue = "0")]
    public virtual double Speed { get; set; } = default!;

    /// <summary>
    /// 当前坐标
    /// </summary>
    [Display(Name = "当前坐标")]
    [DisplayName("当前坐标")]
    [SugarColumn(Length = 768, ColumnDescription = "当前坐标[0,0]", DefaultValue = "[0,0]")]
    [MaxLength(768)]
    public virtual string CurrentPosition { get; set; } = default!;

    /// <summary>
    /// 当前油液
    /// </summary>
    [Display(Name = "当前油液")]
    [DisplayName("当前油液")]
    [SugarColumn(DecimalDigits = 2, ColumnDescription = "当前油液（L）", DefaultValue = "0.00")]
    public virtual decimal CurrentTotaloil { get; set; } = default!;

    /// <summary>
    /// 行驶里程/米
    /// </summary>
    [Display(Name = "行驶里程/米")]
    [DisplayName("行驶里程/米")]
    [SugarColumn(ColumnDescription = "行驶里程/米", DefaultValue = "0")]
    public virtual double Totaldistance { get; set; } = default!;

    /// <summary>
    /// 点火时长/毫秒数
    /// </summary>
    [Display(Name = "点火时长/\t毫秒数")]
    [DisplayName("点火时长/\t毫秒数")]
    [SugarColumn(ColumnDescription = "点火时长/\t毫秒数", DefaultValue = "0")]
    public virtual long Totalacc { get; set; } = default!;

    /// <summary>
    /// 所属所有者 Id 
    /// </summary>
    [Display(Name = "所属所有者 Id ")]
    [DisplayName("所属所有者 Id ")]
    [SugarColumn(ColumnDescription = "所属所有者 Id （产品所有者）", DefaultValue = "0")]
    public virtual long OwnerId { get; set; } = default!;

    /// <summary>
    /// 所属项目
    /// </summary>
    [Display(Name = "所属项目")]
    [DisplayName("所属项目")]
    [SugarColumn(ColumnDescription = "所属项目", DefaultValue = "0")]
    public virtual long ProjectId { get; set; } = default!;

    /// <summary>
    /// 是否禁用
    /// </summary>
    [Display(Name = "是否禁用")]
    [DisplayName("是否禁用")]
    [SugarColumn(ColumnDescription = "是否禁用", DefaultValue = "0")]
    public virtual bool IsDisabled { get; set; } = default!;

    /// <summary>
    /// 备注
    /// </summary>
    [Display(Name = "备注")]
    [DisplayName("备注")]
    [SugarColumn(Length = 6144, ColumnDescription = "备注", DefaultValue = "")]
    [MaxLength(6144)]
    public virtual string Notes { get; set; } = default!;

    /// <summary>
    /// 创建人
    /// </summary>
    [Display(Name = "创建人")]
    [DisplayName("创建人")]
    [SugarColumn(IsOnlyIgnoreUpdate = true, ColumnDescription = "创建人", DefaultValue = "0")]
    public virtual long CreateBy { get; set; } = default!;

    /// <summary>
    /// 创建日期
    /// </summary>
    [Display(Name = "创建日期")]
    [DisplayName("创建日期")]
    [SugarColumn(IsOnlyIgnoreUpdate = true, ColumnDescription = "创建日期", DefaultValue = "1753-01-01 00:00:00")]
    public virtual DateTime CreateTime { get; set; } = default!;

    /// <summary>
    /// 修改人
    /// </summary>
    [Display(Name = "修改人")]
    [DisplayName("修改人")]
    [SugarColumn(ColumnDescription = "修改人", DefaultValue = "0")]
    public virtual long ModifyBy { get; set; } = default!;

    /// <summary>
    /// 修改时间
    /// </summary>
    [Display(Name = "修改时间")]
    [DisplayName("修改时间")]
    [SugarColumn(ColumnDescription = "修改时间", DefaultValue = "1753-01-01 00:00:00")]
    public virtual DateTime ModifyTime { get; set; } = default!;

    /// <summary>
    /// 是否删除，0：未删除，1：删除
    /// </summary>
    [Display(Name = "是否删除，0：未删除，1：删除")]
    [DisplayName("是否删除，0：未删除，1：删除")]
    [SugarColumn(ColumnDescription = "是否删除，0：未删除，1：删除", DefaultValue = "0")]
    public virtual bool IsDeleted { get; set; } = default!;

    /// <summary>
    /// 删除人员
    /// </summary>
    [Display(Name = "删除人员")]
    [DisplayName("删除人员")]
    [SugarColumn(ColumnDescription = "删除人员", DefaultValue = "0")]
    public virtual long DeleteBy { get; set; } = default!;

    /// <summary>
    /// 删除时间
    /// </summary>
    [Display(Name = "删除时间")]
    [DisplayName("删除时间")]
    [SugarColumn(ColumnDescription = "删除时间", DefaultValue = "1753-01-01 00:00:00")]
    public virtual DateTime DeletedTime { get; set; } = default!;
}
