/*
 * Runs an MVC action inside a transaction on the request's ISqlSugarClient: it begins, runs the
 * rest of the pipeline, then rolls back on any exception and otherwise commits.
 */
using Microsoft.AspNetCore.Mvc.Filters;
using Microsoft.Extensions.DependencyInjection;
using SqlSugar;

namespace RenneVik.Attributes;

/// <summary>
/// 工作单元：HTTP 动作在请求的 ISqlSugarClient 的一个事务中执行，成功提交，异常回滚。
/// 它是 MVC 动作过滤器，放在 CAP 订阅方法上不起作用。
/// </summary>
[AttributeUsage(AttributeTargets.Method | AttributeTargets.Class)]
public sealed class UnitOfWorkAttribute : Attribute, IAsyncActionFilter
{
    /// <inheritdoc />
    public async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
    {
        var db = context.HttpContext.RequestServices.GetRequiredService<ISqlSugarClient>();
        await db.BeginTranAsync();
        ActionExecutedContext executed;
        try
        {
            executed = await next();
        }
        catch
        {
            await db.RollbackTranAsync();
            throw;
        }
        // An action exception can come back in executed.Exception instead of being thrown, so this
        // path needs its own rollback.
        if (executed.Exception != null)
            await db.RollbackTranAsync();
        else
            await db.CommitTranAsync();
    }
}
