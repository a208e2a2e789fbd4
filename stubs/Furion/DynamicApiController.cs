// Stand-in for Furion.DynamicApiController (Furion web framework): classes marked
// IDynamicApiController become MVC controllers with routes made from their class and method names.
using System.ComponentModel;
using System.Reflection;
using System.Text.RegularExpressions;
using Furion.FriendlyException;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ActionConstraints;
using Microsoft.AspNetCore.Mvc.ApplicationModels;
using Microsoft.AspNetCore.Mvc.Controllers;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Microsoft.AspNetCore.Routing;
using Microsoft.Extensions.DependencyInjection;

namespace Furion.DynamicApiController;

/// <summary>
/// 标记：实现类是一个动态 API 控制器
/// </summary>
public interface IDynamicApiController { }

/// <summary>
/// 动态 API 的描述：类上给出模块（路由的第二段），方法上给出动作名
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Method, Inherited = true)]
public class ApiDescriptionSettingsAttribute(params string[] groups) : Attribute
{
    /// <summary>分组</summary>
    public string[] Groups { get; } = groups;

    /// <summary>动作名（方法上），缺省为方法名去掉 Async</summary>
    public string Name { get; set; }

    /// <summary>模块（类上），路由 api/{Module}/...</summary>
    public string Module { get; set; }
}

/// <summary>
/// 注册动态 API 控制器
/// </summary>
public static class DynamicApiControllerMvcBuilderExtensions
{
    /// <summary>
    /// 让每个实现 <see cref="IDynamicApiController"/> 的公开具体类成为控制器，给它的动作
    /// 路由 api/{Module}/{类名去 Service，kebab}/{Name 或方法名去 Async，kebab}，
    /// 并把 Oops 的异常回答为 HTTP 400 JSON { code, message }
    /// </summary>
    public static IMvcBuilder AddDynamicApiControllers(this IMvcBuilder builder)
    {
        builder.ConfigureApplicationPartManager(m => m.FeatureProviders.Add(new DynamicApiControllerFeatureProvider()));
        return builder.AddMvcOptions(o =>
        {
            o.Conventions.Add(new DynamicApiConvention());
            o.Filters.Add(new FriendlyExceptionFilter());
        });
    }
}

/// <summary>
/// 把实现 <see cref="IDynamicApiController"/> 的公开具体类认作控制器
/// </summary>
internal sealed class DynamicApiControllerFeatureProvider : ControllerFeatureProvider
{
    protected override bool IsController(TypeInfo type) =>
        type.IsClass && type.IsVisible && !type.IsAbstract && !type.ContainsGenericParameters
        && typeof(IDynamicApiController).IsAssignableFrom(type);
}

/// <summary>
/// 给动态 API 控制器的每个动作设置路由、HTTP 方法（缺省 POST）和参数来源：
/// 没有 From 特性的复杂参数读 JSON 正文，简单参数成为路由段 /{name}
/// </summary>
internal sealed class DynamicApiConvention : IApplicationModelConvention
{
    public void Apply(ApplicationModel application)
    {
        foreach (var controller in application.Controllers.Where(c => typeof(IDynamicApiController).IsAssignableFrom(c.ControllerType)))
        {
            var module = controller.ControllerType.GetCustomAttribute<ApiDescriptionSettingsAttribute>()?.Module;
            var controllerName = Kebab(TrimEnd(controller.ControllerType.Name, "Service"));
            foreach (var action in controller.Actions)
            {
                // In this stub the action name keeps any verb prefix, so GetListAsync routes as
                // get-list. Furion by default strips verb prefixes such as Get or Update from the
                // action name.
                var actionName = action.ActionMethod.GetCustomAttribute<ApiDescriptionSettingsAttribute>()?.Name ?? TrimEnd(action.ActionMethod.Name, "Async");
                var segments = new List<string> { "api", module, controllerName, Kebab(actionName) };
                foreach (var parameter in action.Parameters)
                {
                    if (parameter.BindingInfo?.BindingSource != null || parameter.ParameterType == typeof(CancellationToken)) continue;
                    parameter.BindingInfo ??= new BindingInfo();
                    if (TypeDescriptor.GetConverter(parameter.ParameterType).CanConvertFrom(typeof(string)))
                    {
                        parameter.BindingInfo.BindingSource = BindingSource.Path;
                        segments.Add($"{{{parameter.ParameterName}{(parameter.ParameterInfo.HasDefaultValue ? "?" : "")}}}");
                    }
                    else parameter.BindingInfo.BindingSource = BindingSource.Body;
                }
                var template = string.Join('/', segments.Where(s => !string.IsNullOrEmpty(s)));
                if (action.Selectors.Count == 0) action.Selectors.Add(new SelectorModel());
                foreach (var selector in action.Selectors)
                {
                    // [HttpGet] and the like carry no template, so the whole route is set here.
                    selector.AttributeRouteModel = new AttributeRouteModel(new RouteAttribute(template));
                    if (selector.ActionConstraints.OfType<HttpMethodActionConstraint>().Any()) continue;
                    // In this stub every action without an explicit HTTP method attribute gets
                    // POST. Furion by default picks the verb from the method name's prefix, so Get
                    // gives GET and Delete gives DELETE.
                    selector.ActionConstraints.Add(new HttpMethodActionConstraint(["POST"]));
                    selector.EndpointMetadata.Add(new HttpMethodMetadata(["POST"]));
                }
            }
        }
    }

    private static string TrimEnd(string name, string suffix) =>
        name.Length > suffix.Length && name.EndsWith(suffix, StringComparison.Ordinal) ? name[..^suffix.Length] : name;

    /// <summary>"EffectiveItems" → "effective-items"，"Gps51" → "gps51"</summary>
    private static string Kebab(string name) =>
        Regex.Replace(name, "(?<=[a-z0-9])(?=[A-Z])|(?<=[A-Z])(?=[A-Z][a-z])", "-").ToLowerInvariant();
}
