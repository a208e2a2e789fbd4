/*
 * Base for CAP subscribers: each ExecuteAsync overload opens a fresh async dependency-injection
 * scope, resolves TService from it, runs the caller's delegate, and disposes the scope afterwards.
 */
using DotNetCore.CAP;
using Microsoft.Extensions.DependencyInjection;

namespace RenneVik.Abstractions;

/// <summary>
/// CAP 订阅者基类：每次处理在自己的依赖注入作用域中解析业务服务
/// </summary>
/// <typeparam name="TService">处理消息的业务服务</typeparam>
public abstract class BaseCapSubscribe<TService> : ICapSubscribe
{
    private readonly IServiceScopeFactory _scopeFactory;

    protected BaseCapSubscribe(IServiceScopeFactory scopeFactory)
    {
        _scopeFactory = scopeFactory;
    }

    /// <summary>
    /// 在新的作用域中执行业务服务的操作
    /// </summary>
    protected async Task ExecuteAsync(Func<TService, Task> action)
    {
        // The scope is disposed only after the awaited action finishes, so scoped services stay
        // usable for the whole call and are not shared between messages.
        await using var scope = _scopeFactory.CreateAsyncScope();
        await action(scope.ServiceProvider.GetRequiredService<TService>());
    }

    /// <summary>
    /// 在新的作用域中执行业务服务的操作并返回结果
    /// </summary>
    protected async Task<T> ExecuteAsync<T>(Func<TService, Task<T>> action)
    {
        await using var scope = _scopeFactory.CreateAsyncScope();
        return await action(scope.ServiceProvider.GetRequiredService<TService>());
    }
}
