using System.ComponentModel;

using SqlSugar;

using RenneVik.Attributes;

namespace RenneVik.Earthwork.DataEntity;

/// <summary>
/// 作业面关联业务类型数据模型实体
/// </summary>
[Serializable]
[SugarTable("WorkAreaCategory", "作业面关联业务类型表")]
[System.ComponentModel.DataAnnotations.Schema.Table("WorkAreaCategory")]
[SysTable]
[Description("作业面关联业务类型数据模型实体类")]
[DisplayName("作业面关联业务类型数据模型实体类")]
public class WorkAreaCategory : IDataEntity
{
    /// <summary>
    /// 数据表主键，标识字段
    /// </summary>
    [SugarColumn(ColumnDescription = "主键", IsPrimaryKey = true)]
    [System.ComponentModel.DataAnnotations.Key]
    [System.ComponentModel.DataAnnotations.Required]
    [System.ComponentModel.DataAnnotations.Display(Name = "主键")]
    [DisplayName("主键")]
    public virtual long Id { get; set; }

    /// <summary>
    /// 作业面ID
    /// </summary>
    [SugarColumn(ColumnDescription = "作业面ID", DefaultValue = "0")]
    [System.ComponentModel.DataAnnotations.Display(Name = "作业面ID")]
    [DisplayName("作业面ID")]
    public virtual long WAId { get; set; }

    /// <summary>
    /// 业务类型 1：装土；2：填土；4：弃土；9：营地；
    /// </summary>
    [SugarColumn(ColumnDescription = "业务类型（1：装土；2：填土；4：弃土；9：营地）", DefaultValue = "1")]
    [System.ComponentModel.DataAnnotations.Display(Name = "业务类型")]
    [DisplayName("业务类型")]
    public virtual RenneVik.Enums.WorkAreaCategory Category { get; set; }

    /// <summary>
    /// 类型
    /// </summary>
    [SugarColumn(ColumnDescription = "类型", DefaultValue = "0")]
    [System.ComponentModel.DataAnnotations.Display(Name = "类型")]
    [DisplayName("类型")]
    public virtual int Type { get; set; }
}
