/*
 * Maps one work area to the WorkArea table through SqlSugar. Each row holds a name, a fence
 * polygon and centre point, an external Id and owner, project and area links. The fence and centre
 * go through GeometryConverter into polygon and point columns. IsDisabled and IsDisabledStatistics
 * are stored flags, and deletion is recorded in IsDeleted, DeleteBy and DeletedTime rather than by
 * removing the row. CreateBy and CreateTime are ignored on update, so after insert they keep their
 * first values. Other tables point back to a work area through their WAId column, matched against
 * this entity's Id.
 */
using System.ComponentModel;

using NetTopologySuite.Geometries;

using SqlSugar;

using RenneVik.Attributes;
using RenneVik.DataAccess.SqlSugar;

namespace RenneVik.Earthwork.DataEntity;

/// <summary>
/// 作业面管理数据模型实体
/// </summary>
[Serializable]
[SugarTable("WorkArea", "作业面管理表")]
[System.ComponentModel.DataAnnotations.Schema.Table("WorkArea")]
[SysTable]
[Description("作业面管理数据模型实体类")]
[DisplayName("作业面管理数据模型实体类")]
public class WorkArea : EntityBaseDeleted, IDataEntity
{
    /// <summary>
    /// 数据表主键，标识字段
    /// </summary>
    [SugarColumn(ColumnDescription = "主键", IsPrimaryKey = true)]
    [System.ComponentModel.DataAnnotations.Key]
    [System.ComponentModel.DataAnnotations.Required]
    [System.ComponentModel.DataAnnotations.Display(Name = "主键")]
    [DisplayName("主键")]
    public override long Id { get; set; }

    /// <summary>
    /// 作业区名称
    /// </summary>
    [SugarColumn(ColumnDescription = "工作区域名称", DefaultValue = "", Length = 768)]
    [System.ComponentModel.DataAnnotations.Display(Name = "工作区域名称")]
    [DisplayName("工作区域名称")]
    [System.ComponentModel.DataAnnotations.MaxLength(768)]
    public virtual string Name { get; set; } = null!;

    /// <summary>
    /// 电子围栏数据
    /// </summary>
    [SugarColumn(ColumnDescription = "区域电子围栏数据", ColumnDataType = "polygon", SqlParameterDbType = typeof(GeometryConverter))]
    [System.ComponentModel.DataAnnotations.Display(Name = "区域电子围栏数据")]
    [DisplayName("区域电子围栏数据")]
    public virtual Polygon? FenceArea { get; set; }

    /// <summary>
    /// 电子围栏中心点
    /// </summary>
    [SugarColumn(ColumnDescription = "电子围栏中心点", ColumnDataType = "point", SqlParameterDbType = typeof(GeometryConverter))]
    [System.ComponentModel.DataAnnotations.Display(Name = "电子围栏中心点")]
    [DisplayName("电子围栏中心点")]
    public virtual Point? Center { get; set; }

    /// <summary>
    /// 地图快照
    /// </summary>
    [SugarColumn(ColumnDescription = "地图区域快照", DefaultValue = "", Length = 768)]
    [System.ComponentModel.DataAnnotations.Display(Name = "地图区域快照")]
    [DisplayName("地图区域快照")]
    [System.ComponentModel.DataAnnotations.MaxLength(768)]
    public virtual string Snapshot { get; set; } = null!;

    /// <summary>
    /// 外部数据库ID（Gps51项目对应ID）
    /// </summary>
    [SugarColumn(ColumnDescription = "外部 ID", DefaultValue = "0")]
    [System.ComponentModel.DataAnnotations.Display(Name = "外部 ID")]
    [DisplayName("外部 ID")]
    public virtual int OutId { get; set; }

    /// <summary>
    /// 产品所有者ID
    /// </summary>
    [SugarColumn(ColumnDescription = "所属所有者 Id （产品所有者）", DefaultValue = "0")]
    [System.ComponentModel.DataAnnotations.Display(Name = "所属所有者 Id ")]
    [DisplayName("所属所有者 Id ")]
    public virtual long OwnerId { get; set; }

    /// <summary>
    /// 所属项目
    /// </summary>
    [SugarColumn(ColumnDescription = "所属项目", DefaultValue = "0")]
    [System.ComponentModel.DataAnnotations.Display(Name = "所属项目")]
    [DisplayName("所属项目")]
    public virtual long ProjectId { get; set; }

    /// <summary>
    /// 作业大区ID
    /// </summary>
    [SugarColumn(ColumnDescription = "作业大区域 Id", DefaultValue = "0")]
    [System.ComponentModel.DataAnnotations.Display(Name = "作业大区域 Id")]
    [DisplayName("作业大区域 Id")]
    public virtual long AreaId { get; set; }

    /// <summary>
    /// 作业大区名称
    /// </summary>
    [SugarColumn(ColumnDescription = "作业大区名称", DefaultValue = "", Length = 192)]
    [System.ComponentModel.DataAnnotations.Display(Name = "作业大区名称")]
    [DisplayName("作业大区名称")]
    [System.ComponentModel.DataAnnotations.MaxLength(192)]
    public virtual string AreaName { get; set; } = null!;


    /// <summary>
    /// 是否禁用
    /// </summary>
    [SugarColumn(ColumnDescription = "是否禁用", DefaultValue = "0")]
    [System.ComponentModel.DataAnnotations.Display(Name = "是否禁用")]
    [DisplayName("是否禁用")]
    public virtual bool IsDisabled { get; set; }

    /// <summary>
    /// 是否禁用统计
    /// </summary>
    [SugarColumn(ColumnDescription = "是否禁用统计", DefaultValue = "0")]
    [System.ComponentModel.DataAnnotations.Display(Name = "是否禁用统计")]
    [DisplayName("是否禁用统计")]
    public virtual bool IsDisabledStatistics { get; set; }

    /// <summary>
    /// 备注
    /// </summary>
    [SugarColumn(ColumnDescription = "备注", DefaultValue = "", Length = 6144)]
    [System.ComponentModel.DataAnnotations.Display(Name = "备注")]
    [DisplayName("备注")]
    [System.ComponentModel.DataAnnotations.MaxLength(6144)]
    public virtual string Notes { get; set; } = null!;

    /// <summary>
    /// 创建人
    /// </summary>
    [SugarColumn(ColumnDescription = "创建人", DefaultValue = "0", IsOnlyIgnoreUpdate = true)]
    [System.ComponentModel.DataAnnotations.Display(Name = "创建人")]
    [DisplayName("创建人")]
    public virtual long CreateBy { get; set; }

    /// <summary>
    /// 创建时间
    /// </summary>
    [SugarColumn(ColumnDescription = "创建日期", DefaultValue = "1753-01-01 00:00:00", IsOnlyIgnoreUpdate = true)]
    [System.ComponentModel.DataAnnotations.Display(Name = "创建日期")]
    [DisplayName("创建日期")]
    public virtual DateTime CreateTime { get; set; }

    /// <summary>
    /// 修改人
    /// </summary>
    [SugarColumn(ColumnDescription = "修改人", DefaultValue = "0")]
    [System.ComponentModel.DataAnnotations.Display(Name = "修改人")]
    [DisplayName("修改人")]
    public virtual long ModifyBy { get; set; }

    /// <summary>
    /// 修改时间
    /// </summary>
    [SugarColumn(ColumnDescription = "修改时间", DefaultValue = "1753-01-01 00:00:00")]
    [System.ComponentModel.DataAnnotations.Display(Name = "修改时间")]
    [DisplayName("修改时间")]
    public virtual DateTime ModifyTime { get; set; }

    /// <summary>
    /// 是否删除 0：未删除，1：删除
    /// </summary>
    [SugarColumn(ColumnDescription = "是否删除，0：未删除，1：删除", DefaultValue = "0")]
    [System.ComponentModel.DataAnnotations.Display(Name = "是否删除，0：未删除，1：删除")]
    [DisplayName("是否删除，0：未删除，1：删除")]
    public virtual bool IsDeleted { get; set; }

    /// <summary>
    /// 删除人员
    /// </summary>
    [SugarColumn(ColumnDescription = "删除人员", DefaultValue = "0")]
    [System.ComponentModel.DataAnnotations.Display(Name = "删除人员")]
    [DisplayName("删除人员")]
    public virtual long DeleteBy { get; set; }

    /// <summary>
    /// 删除时间
    /// </summary>
    [SugarColumn(ColumnDescription = "删除时间", DefaultValue = "1753-01-01 00:00:00")]
    [System.ComponentModel.DataAnnotations.Display(Name = "删除时间")]
    [DisplayName("删除时间")]
    public virtual DateTime DeletedTime { get; set; }

    /// <summary>
    /// SqlSugar fills this list with the WorkAreaCategory rows whose WAId equals this area's Id,
    /// and only when a query asks for it with Includes; otherwise it keeps its initial null. One
    /// area can link to several categories, and nothing here stops the same category from appearing
    /// twice.
    /// </summary>
    [Navigate(NavigateType.OneToMany, nameof(WorkAreaCategory.WAId))]
    public virtual List<WorkAreaCategory> Categorys { get; set; } = null!;
}
