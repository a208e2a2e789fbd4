using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

using Furion.DatabaseAccessor;
using NetTopologySuite.Geometries;
using SqlSugar;

using RenneVik;
using RenneVik.Attributes;
using RenneVik.DataAccess.SqlSugar;

namespace RenneVik.Earthwork.DataEntity;

/// <summary>
/// 土方车工作日志数据模型实体类
/// </summary>
[Serializable]
[SugarTable("TruckLog", "土方车工作日志表")]
[Table("TruckLog")]
[SysTable]
[SugarIndex("AREAID_INDEX", nameof(AreaId), OrderByType.Asc, nameof(InTime), OrderByType.Asc, nameof(OutTime), OrderByType.Asc)]
[SugarIndex("TRUCKID_INDEX", nameof(TruckId), OrderByType.Asc, nameof(InTime), OrderByType.Asc, nameof(OutTime), OrderByType.Asc)]
[Description("土方车工作日志数据模型实体类")]
[DisplayName("土方车工作日志数据模型实体类")]
public class TruckLog : IDataEntity
{
    /// <summary>
    /// 土方车日志 Id
    /// </summary>
    [Key]
    [Required]
    [Display(Name = "土方车日志 Id")]
    [DisplayName("土方车日志 Id")]
    [SugarColumn(ColumnDescription = "土方车日志 Id", IsPrimaryKey = true)]
    public virtual long Id { get; set; } = default!;

    /// <summary>
    /// 土方车 Id
    /// </summary>
    [Display(Name = "土方车 Id")]
    [DisplayName("土方车 Id")]
    [SugarColumn(ColumnDescription = "土方车 Id", DefaultValue = "0")]
    public virtual long TruckId { get; set; } = default!;

    /// <summary>
    /// 进入时间
    /// </summary>
    [Display(Name = "进入时间")]
    [DisplayName("进入时间")]
    [SugarColumn(ColumnDescription = "进入时间", DefaultValue = "1753-01-01 00:00:00")]
    public virtual DateTime InTime { get; set; } = DateTime.Now;

    /// <summary>
    /// 离开时间
    /// </summary>
    [Display(Name = "离开时间")]
    [DisplayName("离开时间")]
    [SugarColumn(ColumnDescription = "离开时间", DefaultValue = "1753-01-01 00:00:00")]
    public virtual DateTime OutTime { get; set; } = DateTime.Now;

    /// <summary>
    /// 区域 Id
    /// </summary>
    [Display(Name = "区域 Id")]
    [DisplayName("区域 Id")]
    [SugarColumn(ColumnDescription = "区域 Id", DefaultValue = "0")]
    public virtual long AreaId { get; set; } = default!;

    /// <summary>
    /// 是否有效
    /// </summary>
    [Display(Name = "是否有效")]
    [DisplayName("是否有效")]
    [SugarColumn(ColumnDescription = "是否有效", DefaultValue = "0")]
    public virtual bool IsValid { get; set; } = default!;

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
    /// 创建时间
    /// </summary>
    [Display(Name = "创建时间")]
    [DisplayName("创建时间")]
    [SugarColumn(IsOnlyIgnoreUpdate = true, ColumnDescription = "创建时间", DefaultValue = "1753-01-01 00:00:00")]
    public virtual DateTime CreateTime { get; set; } = DateTime.Now;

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
    public virtual DateTime ModifyTime { get; set; } = DateTime.Now;

    /// <summary>
    /// 工作区域业务分类集合
    /// </summary>
    [Navigate(NavigateType.OneToMany, nameof(WorkAreaCategory.WAId), nameof(AreaId))]
    public virtual List<WorkAreaCategory> Categories { get; set; } = default!;
}
