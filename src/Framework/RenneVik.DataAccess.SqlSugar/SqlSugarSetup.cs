/*
 * Registers the SqlSugar client and generic repository in the container, and at startup creates
 * the tables for marked entity classes. AddSqlSugar must run before InitSysTables, because
 * InitSysTables resolves the client from a scope of the built provider.
 */
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using RenneVik.Attributes;
using SqlSugar;

namespace RenneVik.DataAccess.SqlSugar;

/// <summary>
/// 数据访问的注册与建表
/// </summary>
public static class SqlSugarSetup
{
    /// <summary>
    /// 注册 ISqlSugarClient（作用域内一个，事务在作用域内共用）与 ISqlSugarRepository&lt;&gt;
    /// </summary>
    /// <param name="services"></param>
    /// <param name="connectionString">MariaDB 连接字符串</param>
    public static IServiceCollection AddSqlSugar(this IServiceCollection services, string connectionString)
    {
        // A scoped registration gives each scope its own client, so repositories resolved in the
        // same scope share one connection and one transaction.
        services.AddScoped<ISqlSugarClient>(_ => new SqlSugarClient(connectionString));
        // Open generic registration: one line serves the repository for every entity type.
        services.AddScoped(typeof(ISqlSugarRepository<>), typeof(SqlSugarRepository<>));
        return services;
    }

    /// <summary>
    /// 为这些程序集中每个 [SysTable] 实体建立缺少的表（已有的表补上缺少的列）
    /// </summary>
    public static void InitSysTables(this IServiceProvider provider, params Assembly[] assemblies)
    {
        // Only concrete classes that carry the attribute themselves are taken; with inherit set to
        // false, the attribute on a base class does not count.
        var types = assemblies.SelectMany(a => a.GetTypes())
            .Where(t => t.IsClass && !t.IsAbstract && t.IsDefined(typeof(SysTableAttribute), false))
            .ToArray();
        // The client is scoped, so a scope is needed to resolve it outside a request; disposing
        // the scope releases the client afterwards.
        using var scope = provider.CreateScope();
        scope.ServiceProvider.GetRequiredService<ISqlSugarClient>().CodeFirst.InitTables(types);
    }
}
