using System.ComponentModel;

using SqlSugar;

using RenneVik.Attributes;

namespace RenneVik.Earthwork.DataEntity;

/// <summary>
/// 区域统计数据模型实体
/// </summary>
[Serializable]
[SugarTable("WorkAreaStats", "区域统计表")]
[System.ComponentModel.DataAnnotations.Schema.Table("WorkAreaStats")]
[SysTable]
[Description("区域统计数据模型实体类")]
[DisplayName("区域统计数据模型实体类")]
[SugarIndex("IX_{table}_UNIQUE", nameof(StatDate), OrderByType.Asc, nameof(WAId), OrderByType.Asc, nameof(Category), OrderByType.Asc, true)]
public class WorkAreaStats : IDataEntity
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
    /// 统计日期
    /// </summary>
    [SugarColumn(ColumnDescription = "统计日期", DefaultValue = "1753-01-01")]
    [System.ComponentModel.DataAnnotations.Display(Name = "统计日期")]
    [DisplayName("统计日期")]
    public virtual DateTime StatDate { get; set; }

    /// <summary>
    /// 业务类型 1：装土；2：填土；4：弃土；
    /// </summary>
    [SugarColumn(ColumnDescription = "业务类型（1：装土；2：填土；4：弃土；）", DefaultValue = "1")]
    [System.ComponentModel.DataAnnotations.Display(Name = "业务类型")]
    [DisplayName("业务类型")]
    public virtual RenneVik.Enums.WorkAreaCategory Category { get; set; }

    /// <summary>
    /// 台班
    /// </summary>
    [SugarColumn(ColumnDescription = "台班", DefaultValue = "0")]
    [System.ComponentModel.DataAnnotations.Display(Name = "台班")]
    [DisplayName("台班")]
    public virtual int SiftNum { get; set; }

    /// <summary>
    /// 车次
    /// </summary>
    [SugarColumn(ColumnDescription = "车次", DefaultValue = "0")]
    [System.ComponentModel.DataAnnotations.Display(Name = "车次")]
    [DisplayName("车次")]
    public virtual int TrainNumber { get; set; }

    /// <summary>
    /// 总里程
    /// </summary>
    [SugarColumn(ColumnDescription = "总里程（KM）", DefaultValue = "0.00", DecimalDigits = 2)]
    [System.ComponentModel.DataAnnotations.Display(Name = "总里程")]
    [DisplayName("总里程")]
    public virtual decimal TotalMileage { get; set; }

    /// <summary>
    /// 总油耗
    /// </summary>
    [SugarColumn(ColumnDescription = "总油耗（L）", DefaultValue = "0.00", DecimalDigits = 2)]
    [System.ComponentModel.DataAnnotations.Display(Name = "总油耗")]
    [DisplayName("总油耗")]
    public virtual decimal Totaloil { get; set; }

    /// <summary>
    /// 作业量
    /// </summary>
    [SugarColumn(ColumnDescription = "作业量（m3）", DefaultValue = "0.00", DecimalDigits = 2)]
    [System.ComponentModel.DataAnnotations.Display(Name = "作业量")]
    [DisplayName("作业量")]
    public virtual decimal TotalVolume { get; set; }
}
