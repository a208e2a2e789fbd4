using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Furion.DatabaseAccessor;
using NetTopologySuite.Geometries;
using SqlSugar;

using RenneVik;
using RenneVik.Attributes;
using RenneVik.DataAccess.SqlSugar;
using RenneVik.Enums;

namespace RenneVik.Earthwork.DataEntity;

/// <summary>
/// 土方运输日志数据模型实体类
/// </summary>
[Serializable]
[SugarTable("HaulingLog", "土方运输日志表")]
[Table("HaulingLog")]
[SysTable]
[Description("土方运输日志数据模型实体类")]
[DisplayName("土方运输日志数据模型实体类")]
public class HaulingLog : IDataEntity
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
    /// 土方车 Id
    /// </summary>
    [Display(Name = "土方车 Id")]
    [DisplayName("土方车 Id")]
    [SugarColumn(ColumnDescription = "土方车 Id", DefaultValue = "0")]
    public virtual long TruckId { get; set; } = default!;

    /// <summary>
    /// 业务类型
    /// </summary>
    [Display(Name = "业务类型")]
    [DisplayName("业务类型")]
    [SugarColumn(ColumnDescription = "业务类型（1：填土；2：弃土；3：空车）", DefaultValue = "1")]
    public virtual TransportCategory Category { get; set; } = default!;

    /// <summary>
    /// 是否确认
    /// </summary>
    [Display(Name = "是否确认")]
    [DisplayName("是否确认")]
    [SugarColumn(ColumnDescription = "是否确认", DefaultValue = "0")]
    public virtual bool IsComfirm { get; set; } = default!;

    /// <summary>
    /// 土方车上游区域工作日志 Id
    /// </summary>
    [Display(Name = "土方车上游区域工作日志 Id")]
    [DisplayName("土方车上游区域工作日志 Id")]
    [SugarColumn(ColumnDescription = "土方车上游区域工作日志 Id", DefaultValue = "0")]
    public virtual long UpTruckLogId { get; set; } = default!;

    /// <summary>
    /// 上游区域 Id
    /// </summary>
    [Display(Name = "上游区域 Id")]
    [DisplayName("上游区域 Id")]
    [SugarColumn(ColumnDescription = "上游区域 Id", DefaultValue = "0")]
    public virtual long UpAreaId { get; set; } = default!;

    /// <summary>
    /// 上游坐标
    /// </summary>
    [Display(Name = "上游坐标")]
    [DisplayName("上游坐标")]
    [SugarColumn(Length = 768, ColumnDescription = "上游坐标[0,0]", DefaultValue = "[0,0]")]
    [MaxLength(768)]
    public virtual string UpPosition { get; set; } = default!;

    /// <summary>
    /// 上游区域进入时间
    /// </summary>
    [Display(Name = "上游区域进入时间")]
    [DisplayName("上游区域进入时间")]
    [SugarColumn(ColumnDescription = "上游区域进入时间", DefaultValue = "1753-01-01 00:00:00")]
    public virtual DateTime UpInTime { get; set; } = DateTime.Now;

    /// <summary>
    /// 上游区域离开时间
    /// </summary>
    [Display(Name = "上游区域离开时间")]
    [DisplayName("上游区域离开时间")]
    [SugarColumn(ColumnDescription = "上游区域离开时间", DefaultValue = "1753-01-01 00:00:00")]
    public virtual DateTime UpOutTime { get; set; } = DateTime.Now;

    /// <summary>
    /// 土方车下游区域工作日志 Id
    /// </summary>
    [Display(Name = "土方车下游区域工作日志 Id")]
    [DisplayName("土方车下游区域工作日志 Id")]
    [SugarColumn(ColumnDescription = "土方车下游区域工作日志 Id", DefaultValue = "0")]
    public virtual long DownTruckLogId { get; set; } = default!;

    /// <summary>
    /// 下游区域 Id
    /// </summary>
    [Display(Name = "下游区域 Id")]
    [DisplayName("下游区域 Id")]
    [SugarColumn(ColumnDescription = "下游区域 Id", DefaultValue = "0")]
    public virtual long DownAreaId { get; set; } = default!;

    /// <summary>
    /// 下游坐标
    /// </summary>
    [Display(Name = "下游坐标")]
    [DisplayName("下游坐标")]
    [SugarColumn(Length = 768, ColumnDescription = "下游坐标[0,0]", DefaultValue = "[0,0]")]
    [MaxLength(768)]
    public virtual string DownPosition { get; set; } = default!;

    /// <summary>
    /// 下游区域进入时间
    /// </summary>
    [Display(Name = "下游区域进入时间")]
    [DisplayName("下游区域进入时间")]
    [SugarColumn(ColumnDescription = "下游区域进入时间", DefaultValue = "1753-01-01 00:00:00")]
    public virtual DateTime DownInTime { get; set; } = DateTime.Now;

    /// <summary>
    /// 下游区域离开时间
    /// </summary>
    [Display(Name = "下游区域离开时间")]
    [DisplayName("下游区域离开时间")]
    [SugarColumn(ColumnDescription = "下游区域离开时间", DefaultValue = "1753-01-01 00:00:00")]
    public virtual DateTime DownOutTime { get; set; } = DateTime.Now;

    /// <summary>
    /// 业务周期时间
    /// </summary>
    [Display(Name = "业务周期时间")]
    [DisplayName("业务周期时间")]
    [SugarColumn(ColumnDescription = "业务周期时间（秒）", DefaultValue = "0")]
    public virtual long Duration { get; set; } = default!;

    /// <summary>
    /// 车辆容积
    /// </summary>
    [Display(Name = "车辆容积")]
    [DisplayName("车辆容积")]
    [SugarColumn(DecimalDigits = 2, ColumnDescription = "车辆容积（立方）", DefaultValue = "0.00")]
    public virtual decimal Volume { get; set; } = default!;

    /// <summary>
    /// 是否有效
    /// </summary>
    [Display(Name = "是否有效")]
    [DisplayName("是否有效")]
    [SugarColumn(ColumnDescription = "是否有效", DefaultValue = "0")]
    public virtual bool IsValid { get; set; } = default!;

    /// <summary>
    /// 运距
    /// </summary>
    [Display(Name = "运距")]
    [DisplayName("运距")]
    [SugarColumn(DecimalDigits = 2, ColumnDescription = "运距（KM）", DefaultValue = "0.00")]
    public virtual decimal Distance { get; set; } = default!;

    /// <summary>
    /// 运距油耗
    /// </summary>
    [Display(Name = "运距油耗")]
    [DisplayName("运距油耗")]
    [SugarColumn(DecimalDigits = 2, ColumnDescription = "运距油耗（L）", DefaultValue = "0.00")]
    public virtual decimal Totaloil { get; set; } = default!;

    /// <summary>
    /// 运输轨迹
    /// </summary>
    [Display(Name = "运输轨迹")]
    [DisplayName("运输轨迹")]
    [SugarColumn(ColumnDataType = "linestring", SqlParameterDbType = typeof(GeometryConverter), ColumnDescription = "运输轨迹", DefaultValue = "", IsNullable = true)]
    public virtual LineString Tracks { get; set; } = default!;

    /// <summary>
    /// 解析是否完成
    /// </summary>
    [Display(Name = "解析是否完成")]
    [DisplayName("解析是否完成")]
    [SugarColumn(ColumnDescription = "解析是否完成", DefaultValue = "0")]
    public virtual bool IsFinish { get; set; } = default!;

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
    public virtual DateTime CreateTime { get; set; } = DateTime.Now;
}
