namespace RenneVik.Attributes;

/// <summary>
/// 标记程序启动时建立的表（见 SqlSugarSetup.InitSysTables）
/// </summary>
[AttributeUsage(AttributeTargets.Class, Inherited = false)]
public sealed class SysTableAttribute : Attribute
{
}
