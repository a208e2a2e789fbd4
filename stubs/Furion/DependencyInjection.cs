// Stand-in for Furion.DependencyInjection (Furion web framework): the marker interfaces and the
// start-up scan that registers every ITransient class.
using System.Reflection;
using Furion.DynamicApiController;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Furion.DependencyInjection;

/// <summary>
/// 标记：实现类以瞬时生命周期注册到其自身及其接口
/// </summary>
public interface ITransient { }

/// <summary>
/// 标记：私有依赖（只作标记）
/// </summary>
public interface IPrivateDependency { }

/// <summary>
/// 依赖注入扫描
/// </summary>
public static class DependencyInjectionServiceCollectionExtensions
{
    private static readonly Type[] Markers = [typeof(ITransient), typeof(IPrivateDependency), typeof(IDynamicApiController)];

    /// <summary>
    /// 把给定程序集中每个实现 <see cref="ITransient"/> 的具体类以瞬时生命周期注册到它的每个接口（标记接口除外）及其自身，
    /// 同一对只注册一次；同时注册 IHttpContextAccessor
    /// </summary>
    public static IServiceCollection AddInjectableServices(this IServiceCollection services, params Assembly[] assemblies)
    {
        services.AddHttpContextAccessor();
        var types = assemblies.Distinct().SelectMany(a => a.GetTypes())
            .Where(t => t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters && typeof(ITransient).IsAssignableFrom(t));
        foreach (var type in types)
        {
            foreach (var contract in type.GetInterfaces().Except(Markers))
                services.TryAddEnumerable(ServiceDescriptor.Transient(contract, type));
            services.TryAddTransient(type);
        }
        return services;
    }
}
