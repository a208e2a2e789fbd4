namespace RenneVik.DataAccess.SqlSugar;

/// <summary>
/// 可删除实体基类：只有主键，删除标记等列由实体自己声明
/// </summary>
public abstract class EntityBaseDeleted
{
    /// <summary>
    /// 主键
    /// </summary>
    public virtual long Id { get; set; }
}
